using System.Collections.Generic;
using Chaos.Pool;

namespace Chaos.Undo
{
    /// <summary>
    /// Several steps undone and redone as one.
    /// </summary>
    public class StackedUndo : IUndoStep
    {
        private readonly IUndoStep[] steps;

        /// <summary>
        /// Takes over the pooled list: its steps are copied and the list goes back to ListPool, so
        /// the caller must not use it afterwards.
        /// </summary>
        public StackedUndo(List<IUndoStep> steps)
        {
            this.steps = steps.ToArray();
            ListPool.Free(ref steps);
        }

        internal bool IsEmpty
        {
            get { return steps.Length == 0; }
        }

        /// <summary>
        /// Last step first, so each step finds the state it left.
        /// </summary>
        public void Undo()
        {
            for (var i = steps.Length - 1; i >= 0; i--)
            {
                steps[i].Undo();
            }
        }

        public void Redo()
        {
            for (var i = 0; i < steps.Length; i++)
            {
                steps[i].Redo();
            }
        }
    }
}
