using System;
using System.Collections.Generic;
using Chaos.UI;
using Chaos.UI.Nodes;

namespace Chaos.Undo
{
    /// <summary>
    /// Undo and redo history of the node graph. Nodes are pooled and reused, so steps refer to
    /// nodes by uid and to connections by (node uid, index in nodeConnections), and find them again
    /// among the active nodes through the helpers here.
    /// </summary>
    public static class UndoHandler
    {
        private static readonly List<IUndoStep> undoSteps = new List<IUndoStep>();
        private static readonly List<IUndoStep> redoSteps = new List<IUndoStep>();

        /// <summary>
        /// True while a step is being undone or redone. Replaying a step runs the same code as the
        /// user action, which records steps of its own; those are not kept.
        /// </summary>
        private static bool isReplaying;

        /// <summary>
        /// Records a step and drops the redo history. A stacked step with nothing in it (a press on
        /// the empty grid with nothing selected, for instance) is not recorded, since undoing it
        /// would do nothing.
        /// </summary>
        public static void AddStep(IUndoStep step)
        {
            if (isReplaying) return;
            if (step is StackedUndo stacked && stacked.IsEmpty) return;

            undoSteps.Add(step);
            redoSteps.Clear();
        }

        public static void Undo()
        {
            if (undoSteps.Count == 0) return;

            var step = undoSteps[undoSteps.Count - 1];
            undoSteps.RemoveAt(undoSteps.Count - 1);

            isReplaying = true;
            try
            {
                step.Undo();
            }
            finally
            {
                isReplaying = false;
            }

            redoSteps.Add(step);
            LootProfile.Current.OnOptionChanged();
        }

        public static void Redo()
        {
            if (redoSteps.Count == 0) return;

            var step = redoSteps[redoSteps.Count - 1];
            redoSteps.RemoveAt(redoSteps.Count - 1);

            isReplaying = true;
            try
            {
                step.Redo();
            }
            finally
            {
                isReplaying = false;
            }

            undoSteps.Add(step);
            LootProfile.Current.OnOptionChanged();
        }

        public static void Reset()
        {
            undoSteps.Clear();
            redoSteps.Clear();
        }

        /// <summary>
        /// The active node with this uid, or null when there is none. Uid 0 is never handed out
        /// by NodeManager.CreateNode, so it finds nothing.
        /// </summary>
        internal static NodeBase FindNode(uint uid)
        {
            if (uid == 0) return null;

            var nodes = NodeManager.Instance.AllActiveNodes;
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].uid == uid)
                {
                    return nodes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Where the connection sits in its node's nodeConnections; the same index finds it again
        /// on any node of the same type.
        /// </summary>
        internal static int GetConnectionIndex(NodeConnection connection)
        {
            return Array.IndexOf(connection.nodeBase.nodeConnections, connection);
        }

        /// <summary>
        /// The connection at index in the active node with this uid, or null when that node is
        /// gone or the index is out of range.
        /// </summary>
        internal static NodeConnection FindConnection(uint uid, int index)
        {
            var node = FindNode(uid);
            if (node == null || index < 0 || index >= node.nodeConnections.Length) return null;

            return node.nodeConnections[index];
        }
    }
}
