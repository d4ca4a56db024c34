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

        public PositionUndo(Vector3 positionBefore, NodeBase node)
        {
            uid = node.uid;
            this.positionBefore = positionBefore;
            positionAfter = node.tr.localPosition;
        }

        public void Undo()
        {
            UndoHandler.FindNode(uid)?.ClampPosition(positionBefore);
        }

        public void Redo()
        {
            UndoHandler.FindNode(uid)?.ClampPosition(positionAfter);
        }
    }
}
