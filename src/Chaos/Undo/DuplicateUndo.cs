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
            childUids = UndoHandler.GetChildUids(copy);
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
            UndoHandler.SetChildUids(copy, childUids);
        }
    }
}
