using System;
using System.Collections.Generic;
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>
    /// The IDE's undo (no file declares it; written from its callers): a change a user makes through an editor runs
    /// through DoUndoableAction, which records it (its description, the context it was made in, the resource it
    /// changed) before running it.
    /// </summary>
    public static class UndoManager
    {
        public class UndoableAction
        {
            public string Description { get; }
            public object Context { get; }
            public object Target { get; }

            public UndoableAction(string _description, object _context, object _target)
            {
                Description = _description;
                Context = _context;
                Target = _target;
            }
        }

        private static readonly List<UndoableAction> ms_done = new List<UndoableAction>();

        /// <summary>The actions done, oldest first.</summary>
        public static IReadOnlyList<UndoableAction> Done => ms_done;

        public static void DoUndoableAction(string _description, object _context, Action _action, object _target)
        {
            ms_done.Add(new UndoableAction(_description, _context, _target));
            _action();
        }
    }
}
