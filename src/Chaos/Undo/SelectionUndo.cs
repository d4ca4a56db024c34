/*
 * Stores the node's uid and replays the select or deselect through NodeManager, so the step still
 * applies to a pooled node recreated with the same uid.
 */
using Chaos.UI.Nodes;

namespace Chaos.Undo
{
    /// <summary>
    /// One node selected or deselected.
    /// </summary>
    public class SelectionUndo : IUndoStep
    {
        private readonly uint uid;
        private readonly bool selected;

        /// <param name="selected">Whether the node is selected after the step.</param>
        public SelectionUndo(NodeBase node, bool selected)
        {
            uid = node.uid;
            this.selected = selected;
        }

        public void Undo()
        {
            // Undo applies the opposite state, so undoing a selection deselects the node.
            SetSelected(!selected);
        }

        public void Redo()
        {
            SetSelected(selected);
        }

        private void SetSelected(bool isSelected)
        {
            var node = UndoHandler.FindNode(uid);
            // A node that is no longer active is skipped, and the step does nothing.
            if (node == null) return;

            if (isSelected)
            {
                NodeManager.Instance.SelectNode(node, true);
            }
            else
            {
                NodeManager.Instance.Deselect(node);
            }
        }
    }
}
