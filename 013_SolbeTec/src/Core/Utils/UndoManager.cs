using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The shell's undo context (no file declares the class; written from its callers): the editor (module) or
    /// resource whose changes undo and redo act on, kept in the open project's UndoStack per resource. Modules
    /// registered as context free (the undo history window) leave the context as it is.
    /// </summary>
    public static class UndoManager
    {
        private static object ms_context;
        private static readonly List<WeakReference> ms_contextFree = new List<WeakReference>();

        /// <summary>Raised with the new context when it changes.</summary>
        public static WeakEvent<Action<object>> OnContextChanged { get; } = new WeakEvent<Action<object>>();

        /// <summary>Raised after an undo (true) or a redo (false).</summary>
        public static WeakEvent<Action<bool>> OnUndoRedo { get; } = new WeakEvent<Action<bool>>();

        public static object Context => ms_context;

        /// <summary>Makes the module (or resource) the undo context.</summary>
        public static void SetContext(object _context)
        {
            if (ReferenceEquals(_context, ms_context) || IsContextFree(_context))
                return;
            ms_context = _context;
            OnContextChanged.Throw(_context);
        }

        /// <summary>Drops the context if it is the one given (a module closing).</summary>
        public static void ClearContext(object _context)
        {
            if (_context != null && ReferenceEquals(_context, ms_context))
            {
                ms_context = null;
                OnContextChanged.Throw((object)null);
            }
        }

        /// <summary>
        /// The focus moved: the editor whose window now has it (the module its project layout entry names) becomes the
        /// context; a window of no editor leaves the context as it is.
        /// </summary>
        public static void FocusChanged(GUI.GUIBase _activeGadget, GUI.GUIBase _activeWindow)
        {
            for (var gadget = _activeGadget ?? _activeWindow; gadget != null; gadget = gadget.Parent)
            {
                if (User.UserPrefs.ProjectLayout.GetOwner(gadget) is IResourceEditor editor)
                {
                    SetContext(editor);
                    return;
                }
            }
        }

        public static void RegisterContextFreeModule(object _module)
        {
            ms_contextFree.RemoveAll(_r => !_r.IsAlive);
            ms_contextFree.Add(new WeakReference(_module));
        }

        private static bool IsContextFree(object _module) => _module != null && ms_contextFree.Any(_r => ReferenceEquals(_r.Target, _module));

        /// <summary>The resource the context edits: the context itself, or the first resource its editor has open.</summary>
        public static ResourceBase GetParentContext()
        {
            switch (ms_context)
            {
                case ResourceBase resource:
                    return resource;
                case IResourceEditor editor:
                    return editor.GetResourceIds()?.FirstOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>After an undo or redo: a command result that names where the change is (UndoFocus) opens it there.</summary>
        public static void Refocus(object _result)
        {
            if (_result is UndoFocus focus && !string.IsNullOrEmpty(focus.Command))
                Command.execute(focus.Command, focus.Ids);
        }

        // A change a user makes through an editor runs through DoUndoableAction, which records it (its description,
        // the context it was made in, the resource it changed) before running it.
        public class DoneAction
        {
            public string Description { get; }
            public object Context { get; }
            public object Target { get; }

            public DoneAction(string _description, object _context, object _target)
            {
                Description = _description;
                Context = _context;
                Target = _target;
            }
        }

        private static readonly List<DoneAction> ms_done = new List<DoneAction>();

        /// <summary>The actions done, oldest first.</summary>
        public static IReadOnlyList<DoneAction> Done => ms_done;

        public static void DoUndoableAction(string _description, object _context, Action _action, object _target = null)
        {
            ms_done.Add(new DoneAction(_description, _context, _target));
            _action();
        }
    
        /// <summary>
        /// Records a change already made in the current context's editor as one step of the open project's undo
        /// history (kept per resource: the one the context edits), with how to undo and redo it.
        /// </summary>
        public static void UndoableAction(string _description, Action _undo, Action _redo, object _owner)
        {
            var resource = GetParentContext();
            if (resource == null)
                return;
            ProjectInfo.Current?.StoreUndoCommand(new UndoActionCommand(_description, new UndoFocus(null, new[] { resource }), _undo, _redo));
        }
    }
}
