namespace Chaos.Undo
{
    /// <summary>
    /// One recorded change of the node graph. Undo returns the graph to the state before the change
    /// and Redo to the state after it.
    /// </summary>
    public interface IUndoStep
    {
        void Undo();
        void Redo();
    }
}
