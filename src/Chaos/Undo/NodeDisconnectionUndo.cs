using Chaos.UI.Nodes;

namespace Chaos.Undo
{
    /// <summary>
    /// A link broken between a parent's output and a child's input: the inverse of
    /// NodeConnectionUndo, so it undoes by making the link and redoes by breaking it.
    /// </summary>
    public class NodeDisconnectionUndo : IUndoStep
    {
        private readonly NodeConnectionUndo link;

        /// <summary>
        /// Must be built before the link is cleared, while both ends are still known.
        /// </summary>
        public NodeDisconnectionUndo(NodeConnection parent, NodeConnection child)
        {
            link = new NodeConnectionUndo(parent, child);
        }

        public void Undo()
        {
            link.Redo();
        }

        public void Redo()
        {
            link.Undo();
        }
    }
}
