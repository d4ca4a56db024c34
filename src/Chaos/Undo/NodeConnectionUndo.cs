using Chaos.UI.Nodes;

namespace Chaos.Undo
{
    /// <summary>
    /// A link made from a parent's output to a child's input. Both ends are kept as (node uid,
    /// connection index); when either node is gone the step does nothing.
    /// </summary>
    public class NodeConnectionUndo : IUndoStep
    {
        private readonly uint parentUid;
        private readonly int parentIndex;
        private readonly uint childUid;
        private readonly int childIndex;

        public NodeConnectionUndo(NodeConnection parent, NodeConnection child)
        {
            parentUid = parent.nodeBase.uid;
            parentIndex = UndoHandler.GetConnectionIndex(parent);
            childUid = child.nodeBase.uid;
            childIndex = UndoHandler.GetConnectionIndex(child);
        }

        /// <summary>
        /// Breaks the link, if it is there.
        /// </summary>
        public void Undo()
        {
            var parent = UndoHandler.FindConnection(parentUid, parentIndex);
            var child = UndoHandler.FindConnection(childUid, childIndex);
            if (parent == null || child == null) return;

            if (child.connectedTo == parent)
            {
                child.ClearExistingConnection();
            }
        }

        /// <summary>
        /// Makes the link again, unless it is already there. An input has one parent, so a link
        /// the child may have elsewhere is dropped first.
        /// </summary>
        public void Redo()
        {
            var parent = UndoHandler.FindConnection(parentUid, parentIndex);
            var child = UndoHandler.FindConnection(childUid, childIndex);
            if (parent == null || child == null) return;
            if (child.connectedTo == parent) return;

            child.ClearExistingConnection();
            parent.TakeConnectionFromNode(child);
        }
    }
}
