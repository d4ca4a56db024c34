using Chaos.UI.Nodes;
using UnityEngine;

namespace Chaos.Undo
{
    /// <summary>
    /// A node added from the grid menu.
    /// </summary>
    public class CreateUndo<T> : IUndoStep where T : NodeBase
    {
        private readonly uint uid;
        private readonly Vector3 localPosition;

        public CreateUndo(T node)
        {
            uid = node.uid;
            localPosition = node.tr.localPosition;
        }

        /// <summary>
        /// Removes the node. All its links are cleared first, children included, because pooling
        /// only clears the node's own side.
        /// </summary>
        public void Undo()
        {
            UndoHandler.RemoveNode(UndoHandler.FindNode(uid));
        }

        /// <summary>
        /// Recreates the node with the uid it had, so later steps find it again. Nothing happens
        /// when a node with that uid is still there.
        /// </summary>
        public void Redo()
        {
            if (UndoHandler.FindNode(uid) != null) return;

            var node = NodeManager.Instance.CreateNode<T>(uid);
            node.tr.localPosition = localPosition;
        }
    }
}
