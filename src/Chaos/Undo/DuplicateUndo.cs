using System.Collections.Generic;
using Chaos.Pool;
using Chaos.UI.Nodes;
using UnityEngine;

namespace Chaos.Undo
{
    /// <summary>
    /// A node duplicated, with or without its children. The copies are kept by uid, the children
    /// in the depth-first order NodeBase.DuplicateNodeAndChildrenRecursive creates them in, so a
    /// redo can hand every new copy the uid its earlier copy had.
    /// </summary>
    public class DuplicateUndo : IUndoStep
    {
        private readonly uint sourceUid;
        private readonly uint copyUid;
        private readonly Vector2 copyPosition;
        private readonly bool withChildren;
        private readonly uint[] childUids;

        public DuplicateUndo(NodeBase source, NodeBase copy, bool withChildren)
        {
            sourceUid = source.uid;
            copyUid = copy.uid;
            copyPosition = copy.tr.localPosition;
            this.withChildren = withChildren;

            var children = ListPool.Get<NodeBase>();
            if (withChildren)
            {
                GetChildren(copy, children);
            }
            childUids = new uint[children.Count];
            for (var i = 0; i < children.Count; i++)
            {
                childUids[i] = children[i].uid;
            }
            ListPool.Free(ref children);
        }

        /// <summary>
        /// Removes the copy and its copied children, clearing their links first.
        /// </summary>
        public void Undo()
        {
            for (var i = childUids.Length - 1; i >= 0; i--)
            {
                UndoHandler.RemoveNode(UndoHandler.FindNode(childUids[i]));
            }
            UndoHandler.RemoveNode(UndoHandler.FindNode(copyUid));
        }

        /// <summary>
        /// Duplicates the source again, as the user action did, and gives the new copies back
        /// the uids the undone ones had.
        /// </summary>
        public void Redo()
        {
            var source = UndoHandler.FindNode(sourceUid);
            if (source == null) return;

            NodeManager.Instance.ClearSelection();
            var copy = source.DuplicateNode(copyPosition, null);
            copy.uid = copyUid;
            if (!withChildren) return;

            source.DuplicateNodeAndChildrenRecursive(source, copy);

            var children = ListPool.Get<NodeBase>();
            GetChildren(copy, children);
            for (var i = 0; i < children.Count && i < childUids.Length; i++)
            {
                children[i].uid = childUids[i];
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
