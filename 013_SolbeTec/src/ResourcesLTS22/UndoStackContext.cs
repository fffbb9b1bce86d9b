/*
 * Per-resource undo history: a command list with the newest command at position 0, and Index, the
 * count of newest commands currently undone.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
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
