/*
 * Wraps a pair of ContextAction delegates as an undo and redo command. Each call passes the stored
 * context object and focus to its delegate and returns the focus as the object to update.
 */
using System;
using System.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Like UndoActionCommand but it can accept optional contextual information when un/redoing.
    /// </summary>
    public sealed class UndoActionContextCommand : IUndoRedoCommand
    {
        private readonly object mContext;
        private readonly UndoFocus mFocus;
        private readonly ContextAction UndoAction;
        private readonly ContextAction RedoAction;

        /// <summary>
        /// This is the focus's first id, or null when it has none.
        /// </summary>
        public ResourceBase Context => mFocus?.Ids.FirstOrDefault();

        public string Description { get; }
        /// <summary>
        /// A null locator means the command is not tied to a single property.
        /// </summary>
        public ResourceLocator PropertyLocator { get => null; }
        public bool ShouldSerializeDescription() => false;

        public UndoActionContextCommand(string _description, UndoFocus _focus, object _context, ContextAction _undo, ContextAction _redo)
        {
            // Because a null focus is rejected here and the field is readonly, Undo and Redo
            // always have a focus to pass and return.
            if (_focus == null)
            {
                throw new Exception("Focus is null");
            }

            Description = _description;
            mContext = _context;
            mFocus = _focus;
            UndoAction = _undo;
            RedoAction = _redo;
        }

        public object Undo()
        {
            UndoAction(mContext, mFocus);
            return mFocus;
        }

        public object Redo()
        {
            RedoAction(mContext, mFocus);
            return mFocus;
        }
    }
}
