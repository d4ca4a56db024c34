using Chaos.UI.Nodes;
using UnityEngine;

namespace Chaos.Undo
{
    /// <summary>
    /// A node deleted, alone or with its children. The node's data is kept as its own
    /// ToSerializedData gives it, its parent link as (node uid, connection index), and its
    /// children's uids so the restored children get them back.
    /// </summary>
    public class DeleteUndo<TNode, TData> : IUndoStep where TNode : NodeBase where TData : class
    {
        private readonly uint uid;
        private readonly TData data;
        private readonly Vector3 localPosition;
        private readonly bool restoreChildren;
        /// <summary>
        /// 0 when the node had no parent; NodeManager never hands out uid 0.
        /// </summary>
        private readonly uint parentUid;
        private readonly int parentIndex = -1;
        private readonly uint[] childUids;

        /// <summary>
        /// Built before the node is retired. When the caller has already cleared its links, no
        /// parent is kept; the caller's disconnection steps restore them instead.
        /// </summary>
        public DeleteUndo(TNode node, bool restoreChildren)
        {
            uid = node.uid;
            data = node.ToSerializedData<TData>();
            localPosition = node.tr.localPosition;
            this.restoreChildren = restoreChildren;
            childUids = UndoHandler.GetChildUids(node);

            var parent = node.GetInputConnection()?.connectedTo;
            if (parent != null)
            {
                parentUid = parent.nodeBase.uid;
                parentIndex = UndoHandler.GetConnectionIndex(parent);
            }
        }

        /// <summary>
        /// Recreates the node with its uid at its position and loads its data back, its children
        /// too when they were deleted with it.
        /// </summary>
        public void Undo()
        {
            if (UndoHandler.FindNode(uid) != null) return;

            var node = NodeManager.Instance.CreateNode<TNode>(uid);
            node.tr.localPosition = localPosition;
            node.LoadSerializedData(data, UndoHandler.FindConnection(parentUid, parentIndex), restoreChildren);
            UndoHandler.SetChildUids(node, childUids);
        }

        /// <summary>
        /// Deletes the node again, with its children when they were deleted with it.
        /// </summary>
        public void Redo()
        {
            var node = UndoHandler.FindNode(uid);
            if (node == null) return;

            if (restoreChildren)
            {
                node.DeleteChildNodes();
                return;
            }

            UndoHandler.RemoveNode(node);
        }
    }
}
