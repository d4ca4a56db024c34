using Chaos.UI.Nodes;
using UnityEngine;

namespace Chaos.Undo
{
    /// <summary>
    /// One node moved by a drag. Built when the drag ends, so the node's current position is the
    /// one after the move.
    /// </summary>
    public class PositionUndo : IUndoStep
    {
        private readonly uint uid;
        private readonly Vector3 positionBefore;
        private readonly Vector3 positionAfter;

        /// <summary>
        /// The node's position before its next move becomes the one after this move, since a press
        /// on a node that stays selected does not refresh it.
        /// </summary>
        public PositionUndo(Vector3 positionBefore, NodeBase node)
        {
            uid = node.uid;
            this.positionBefore = positionBefore;
            positionAfter = node.tr.localPosition;
            node.positionBeforeMove = positionAfter;
        }

        public void Undo()
        {
            MoveTo(positionBefore);
        }

        public void Redo()
        {
            MoveTo(positionAfter);
        }

        private void MoveTo(Vector3 position)
        {
            var node = UndoHandler.FindNode(uid);
            if (node == null) return;

            node.ClampPosition(position);
            node.positionBeforeMove = node.tr.localPosition;
        }
    }
}
