/*
 * Keeps a separate undo history for each ResourceBase, with the newest command at position 0 and
 * Index counting how many of the newest commands are currently undone. Undo applies the command at
 * Index and moves Index up, while Redo moves it down and reapplies. Storing a new command first
 * discards the undone ones. The Pre/Post methods only raise notifications and call the Owner's
 * hooks, without touching any history. Every notification goes to watchers registered here and is
 * then forwarded to Owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    public sealed class UndoStack
    {
        /// <summary>
        /// Property names passed to Throw_Change, so watchers can subscribe to a specific undo
        /// event by name.
        /// </summary>
        public const string PreUndoAction = "PreUndo";
        public const string UndoAction = "Undo";
        public const string PostUndoAction = "PostUndo";

        public const string PreRedoAction = "PreRedo";
        public const string RedoAction = "Redo";
        public const string PostRedoAction = "PostRedo";

        public const string NewUndoAction = "NewUndoAction";
        public const string UndoSystemActive = "UndoSystemActive";

        /// <summary>
        /// While false, StoreUndoCommand ignores commands, CanUndo and CanRedo report false, and
        /// Clear needs _force.
        /// </summary>
        private bool mIsActive = false;
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        public bool EventsSuppressed { get; set; } = false;

        public bool IsActive
        {
            get { return mIsActive; }
            // Raises UndoSystemActive on every assignment, even when the value doesn't change.
            set
            {
                mIsActive = value;
                Throw_Change(UndoSystemActive);
            }
        }

        /// <summary>
        /// A history is created when the first command for a resource is stored, and it is removed
        /// only by Clear.
        /// </summary>
        private readonly Dictionary<ResourceBase, UndoStackContext> contexts = new Dictionary<ResourceBase, UndoStackContext>();

        /// <summary>
        /// Yields newest first; a null or unknown resource gives an empty sequence.
        /// </summary>
        public IEnumerable<IUndoCommand> ReadStack(ResourceBase resourceContext)
        {
            if (resourceContext != null && contexts.TryGetValue(resourceContext, out var context))
            {
                foreach (IUndoCommand command in context.Stack)
                {
                    yield return command;
                }
            }
        }

        public int GetIndex(ResourceBase resourceContext)
        {
            if (resourceContext != null &&  contexts.TryGetValue(resourceContext, out var context))
            {
                return context.Index;
            }
            return 0;
        }

        public bool CanUndo(ResourceBase resourceContext)
        {
            if (resourceContext != null && contexts.TryGetValue(resourceContext, out var context))
            {
                // Index < Count means at least one command below the undone ones is still applied.
                return IsActive && 0 < context.Stack.Count && (context.Index < context.Stack.Count);
            }
            return false;
        }

        public bool CanRedo(ResourceBase resourceContext)
        {
            if (resourceContext != null && contexts.TryGetValue(resourceContext, out var context))
            {
                return IsActive && 0 < context.Index;
            }
            return false;
        }

        #region Undo To Disk
        public bool SaveStack(string _path)
        {
            return false;
        }

        public void LoadStack(string _path)
        {
        }
        #endregion

        /// <summary>
        /// Example: stack [C, B, A] with Index 2 means C and B are undone. Removing C at position 0
        /// gives [B, A] and Index 1, so B is still the next redo and A the next undo. Removing A
        /// leaves Index alone.
        /// </summary>
        public bool Remove(IUndoCommand _cmd)
        {
            // Commands are looked up by their own Context. Removing an undone command steps Index
            // back, so Index keeps pointing at the same command as before.
            if(_cmd == null || !contexts.TryGetValue(_cmd.Context, out var context))
            {
                return false;
            }
            int position = context.Stack.IndexOf(_cmd);
            bool removed = position >= 0;
            if (removed)
            {
                context.Stack.RemoveAt(position);
                if (position < context.Index)
                {
                    context.Index--;
                }
                Throw_Change(NewUndoAction);
            }

            return removed;
        }

        /// <summary>
        /// Drops the resource's whole history and raises NewUndoAction even if no history existed.
        /// _force bypasses the inactive check.
        /// </summary>
        public bool Clear(ResourceBase resourceContext, bool _force = false)
        {
            if (!_force && !IsActive)
            {
                return false;
            }

            contexts.Remove(resourceContext);
            Throw_Change(NewUndoAction);
            return true;
        }

        public void PreUndo()
        {
            Throw_Change(PreUndoAction);

            Owner?.PreUndo();
        }

        /// <summary>
        /// A null result may mean nothing was undone. A command that isn't an IUndoRedoCommand
        /// still advances Index and returns null without a notification.
        /// </summary>
        public object Undo(ResourceBase resourceContext)
        {
            if (resourceContext == null || !contexts.TryGetValue(resourceContext, out var context))
            {
                return null;
            }
            if (context.Stack.Count != context.Index)
            {
                // The post-increment reads the command at the old Index: with [C, B, A] and Index
                // 0 this undoes C and leaves Index at 1.
                IUndoRedoCommand cmd = context.Stack.ElementAt(context.Index++) as IUndoRedoCommand;
                if (cmd == null)
                {
                    return null;
                }

                object result = cmd.Undo();
                Throw_Change(UndoAction);
                return result;
            }
            return null;
        }

        public void PostUndo()
        {
            Throw_Change(PostUndoAction);

            Owner?.PostUndo();
        }

        public void PreRedo()
        {
            Throw_Change(PreRedoAction);

            Owner?.PreRedo();
        }

        public object Redo(ResourceBase resourceContext)
        {
            if (resourceContext == null || !contexts.TryGetValue(resourceContext, out var context))
            {
                return null;
            }
            if (0 < context.Index)
            {
                // Pre-decrement: with Index 2 over [C, B, A] this redoes B and leaves Index at 1.
                IUndoRedoCommand cmd = context.Stack.ElementAt(--context.Index) as IUndoRedoCommand;
                if (cmd == null)
                {
                    return null;
                }

                object result = cmd.Redo();
                Throw_Change(RedoAction);
                return result;
            }
            return null;
        }

        public void PostRedo()
        {
            Throw_Change(PostRedoAction);

            Owner?.PostRedo();
        }

        /// <summary>
        /// Ignores commands while inactive, null commands and commands without a Context. Stack
        /// commands act on an existing history and are not stored. Any other command first drops
        /// every undone entry, then is inserted at position 0 with Index reset to 0.
        /// </summary>
        public void StoreUndoCommand(IUndoCommand _cmd)
        {
            if (!IsActive)
            {
                return;
            }
            if (_cmd == null)
            {
                return;
            }

            if (_cmd is IUndoStackCommand stackCommand)
            {
                ProcessStackCommand(stackCommand, stackCommand.Context);
                return;
            }

            UndoStackContext context = null;
            if (_cmd.Context != null)
            {
                if(!contexts.TryGetValue(_cmd.Context, out context))
                {
                    context = new UndoStackContext();
                    contexts[_cmd.Context] = context;
                }
            }
            if(context == null)
            {
                return;
            }

            // Undone entries sit at the front, so removing position 0 Index times clears exactly
            // them. For example, [C, B, A] with Index 1 becomes [B, A], and storing D then gives
            // [D, B, A].
            while(0 < context.Index)
            {
                // remove the states in the history that were undone before the new state was added.
                context.Stack.RemoveAt(0);
                context.Index--;
            }
            context.Index = 0;

            context.Stack.Insert(0, _cmd);


            // When the changed member carries UndoCollapseAttribute, a
            // CollapseRepeatedUndoCommand(0) is run on this history right after the insert, before
            // NewUndoAction is raised.
            if (_cmd is IUndoRedoCommand undoCmd && undoCmd.PropertyLocator?.GetProperty()?.Item2.IsDefined(typeof(UndoCollapseAttribute)) == true)
            {
                ProcessStackCommand(new CollapseRepeatedUndoCommand(0), _cmd.Context);
            }
            Throw_Change(NewUndoAction);
        }

        /// <summary>
        /// Does nothing when the resource has no history yet, and raises no notification itself.
        /// </summary>
        private void ProcessStackCommand(IUndoStackCommand _cmd, ResourceBase _context)
        {
            if (!contexts.TryGetValue(_context, out var context))
            {
                return;
            }
            _cmd.Perform(context);
        }

        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        /// <summary>
        /// With no explicit name, CallerMemberName fills in the calling member's name, and the
        /// sender defaults to this stack. Local watchers are notified before the call is forwarded
        /// to Owner with the same arguments.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = false)
        {
            if(_object == null)
            {
                _object = this;
            }
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);

        }
    }

    /// <summary>
    /// Stack holds the newest command first. Index is the count of undone commands at its front,
    /// from 0 up to Stack.Count.
    /// </summary>
    public sealed class UndoStackContext
    {
        public List<IUndoCommand> Stack { get; }
        public int Index { get; set; }

        public UndoStackContext()
        {
            Stack = new List<IUndoCommand>();
            Index = 0;
        }
    }

    /// <summary>
    /// Holds a command name and the list of resources it concerns; the list reference is stored as
    /// given.
    /// </summary>
    public sealed class UndoFocus
    {
        public string Command { get; }
        public IReadOnlyList<ResourceBase> Ids { get; }

        public UndoFocus(string command, IReadOnlyList<ResourceBase> ids)
        {
            Command = command;
            Ids = ids;
        }
    }
}
