/*
 * One resource's undo history: UndoStack inserts newest commands at index 0, and Index counts how
 * many are undone.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public sealed class UndoStackContext
    {
        public List<IUndoCommand> Stack { get; }

        public int Index { get; set; }

        public UndoStackContext()
        {
            this.Stack = new List<IUndoCommand>();
            this.Index = 0;
        }
    }
}
