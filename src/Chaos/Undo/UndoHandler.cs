using System;
using System.Collections.Generic;
using Chaos.Pool;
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
            Replay(undoSteps, redoSteps, step => step.Undo());
        }

        public static void Redo()
        {
            Replay(redoSteps, undoSteps, step => step.Redo());
        }

        /// <summary>
        /// Takes the newest step from one history, replays it and moves it to the other; the graph
        /// changed, so the profile is marked unsaved.
        /// </summary>
        private static void Replay(List<IUndoStep> from, List<IUndoStep> to, Action<IUndoStep> replay)
        {
            if (from.Count == 0) return;

            var step = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);

            isReplaying = true;
            try
            {
                replay(step);
            }
            finally
            {
                isReplaying = false;
            }

            to.Add(step);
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

        /// <summary>
        /// Unlinks the node from its parent and children and retires it to its pool; nothing for
        /// a node that is gone.
        /// </summary>
        internal static void RemoveNode(NodeBase node)
        {
            if (node == null) return;

            for (var i = 0; i < node.nodeConnections.Length; i++)
            {
                node.nodeConnections[i].ClearAllConnections();
            }
            NodeManager.Instance.RetireNode(node);
        }

        /// <summary>
        /// The uids of the nodes below node, in the order GetChildren gives, which is the order
        /// duplicating or loading a subtree creates its nodes in.
        /// </summary>
        internal static uint[] GetChildUids(NodeBase node)
        {
            var children = ListPool.Get<NodeBase>();
            GetChildren(node, children);
            var uids = new uint[children.Count];
            for (var i = 0; i < children.Count; i++)
            {
                uids[i] = children[i].uid;
            }
            ListPool.Free(ref children);

            return uids;
        }

        /// <summary>
        /// Hands the nodes below a rebuilt node back the uids GetChildUids gave for the earlier
        /// ones, so the steps that name them find them again.
        /// </summary>
        internal static void SetChildUids(NodeBase node, uint[] uids)
        {
            var children = ListPool.Get<NodeBase>();
            GetChildren(node, children);
            for (var i = 0; i < children.Count && i < uids.Length; i++)
            {
                children[i].uid = uids[i];
            }
            ListPool.Free(ref children);
        }

        /// <summary>
        /// Adds the nodes below node depth-first: female connections in nodeConnections order,
        /// then each connection's children in connectedNodes order, each before its own children.
        /// </summary>
        private static void GetChildren(NodeBase node, List<NodeBase> children)
        {
            for (var i = 0; i < node.nodeConnections.Length; i++)
            {
                var connection = node.nodeConnections[i];
                if (!connection.isFemale || !connection.HasChildConnections) continue;

                for (var x = 0; x < connection.connectedNodes.Count; x++)
                {
                    var child = connection.connectedNodes[x].nodeBase;
                    children.Add(child);
                    GetChildren(child, children);
                }
            }
        }
    }
}
