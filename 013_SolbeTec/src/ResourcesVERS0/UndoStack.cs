using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Keeps a separate history per resource. Index 0 is the newest command, and Index counts how
    /// many of the newest commands are currently undone.
    /// </summary>
    public sealed class UndoStack
    {
        /// <summary>
        /// This basically signals that the undo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string PreUndoAction = "PreUndo";

        /// <summary>
        /// This basically signals that the undo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string UndoAction = "Undo";

        /// <summary>
        /// This basically signals that the undo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string PostUndoAction = "PostUndo";

        /// <summary>
        /// This basically signals that the redo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string PreRedoAction = "PreRedo";

        /// <summary>
        /// This basically signals that the redo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string RedoAction = "Redo";

        /// <summary>
        /// This basically signals that the redo command has occured. This is not an event so much as searchable
        /// string.
        /// </summary>
        public const string PostRedoAction = "PostRedo";

        public const string NewUndoAction = "NewUndoAction";

        public const string UndoSystemActive = "UndoSystemActive";

        /// <summary>
        /// Keyed by resource, so each resource's history is independent of the others and is
        /// dropped whole by Clear.
        /// </summary>
        private readonly Dictionary<ResourceBase, UndoStackContext> contexts =
            new Dictionary<ResourceBase, UndoStackContext>();

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; } = null;
	  
		public bool EventsSuppressed { get; set; } = false;

		private bool mIsActive = false;
		/// <summary>
		/// Every assignment raises UndoSystemActive, even when the value does not change.
		/// </summary>
		public bool IsActive
        {
            get => mIsActive;
            set 
			{
                mIsActive = value;
				Throw_Change(UndoSystemActive);
            }
        }

        /// <summary>
        /// Yields newest first. Yields nothing for a null resource or one with no history.
        /// </summary>
        public IEnumerable<IUndoCommand> ReadStack(ResourceBase resourceContext)
        {
            if (null == resourceContext)
            {
                yield break;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                yield break;
            }

            foreach (IUndoCommand cmd in context.Stack)
            {
                yield return cmd;
            }
        }

        /// <summary>
        /// Returns 0 both for an unknown resource and for a resource with nothing undone.
        /// </summary>
        public int GetIndex(ResourceBase resourceContext)
        {
            if (null == resourceContext)
            {
                return 0;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                return 0;
            }

            return context.Index;
        }

        public bool CanUndo(ResourceBase resourceContext)
        {            
            if (null == resourceContext)
            {
                return false;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                return false;
            }

            // Undo is possible while some command below the undone prefix remains. For example,
            // with Count 3 and Index 3 everything is already undone.
            return this.IsActive && 0 < context.Stack.Count && context.Index < context.Stack.Count;
        }

        public bool CanRedo(ResourceBase resourceContext)
        {
            if (null == resourceContext)
            {
                return false;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                return false;
            }

            // Redo re-applies the most recently undone command, which sits at Index - 1.
            return this.IsActive && 0 < context.Index;
        }

        public bool SaveStack(string _path)
        {
            return false;
        }

		public void LoadStack(string _path)
		{

		}

		/// <summary>
		/// A removal only raises NewUndoAction when the command was actually in its resource's
		/// list. Removing an undone command (below Index) lowers Index, so undo and redo still
		/// reach the same commands.
		/// </summary>
		public bool Remove(IUndoCommand _cmd)
        {
            if (null == _cmd || !this.contexts.TryGetValue(_cmd.Context, out UndoStackContext context))
            {
                return false;
            }

            int position = context.Stack.IndexOf(_cmd);
            bool result = context.Stack.Remove(_cmd);

            if (result)
            {
                if (position < context.Index)
                {
                    context.Index--;
                }
                Throw_Change(NewUndoAction);
            }

            return result;
        }

        /// <summary>
        /// Empties out Undo history. Please call this when creating a new resource, should overwrite any undo
        /// commands from the last resource made with the same name.
        /// Does force empty regardless of whether stack is active or not, when _force is true.
        /// </summary>
        public bool Clear(ResourceBase resourceContext, bool _force = false)
        { 
            // Unless forced, an inactive stack leaves history alone so that loading does not wipe
            // it.
            if (!_force && !this.IsActive)
            {
                return false;
            }
            // Removing an unknown or absent resource is harmless, and NewUndoAction is still
            // raised.
            this.contexts.Remove(resourceContext);

            Throw_Change(NewUndoAction);
            return true;
        }

        public void PreUndo()
        {
			Throw_Change(PreUndoAction);
			this.Owner?.PreUndo();
		}

		/// <summary>
		/// Returns null when there is nothing to undo, or when the entry is not an
		/// IUndoRedoCommand. In that second case Index has still advanced past the entry.
		/// </summary>
		public object Undo(ResourceBase resourceContext)
        {
            if (null == resourceContext)
            {
                return null;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                return null;
            }

            if (context.Stack.Count != context.Index)
            {
                // The post-increment moves the entry into the undone prefix before it runs. For
                // example, Index 0 undoes Stack[0] and leaves Index at 1.
                if (!(context.Stack.ElementAt(context.Index++) is IUndoRedoCommand cmd))
                {
                    return null;
                }

                var result = cmd.Undo();
				Throw_Change(UndoAction);

				return result;
            }

            return null;
        }

		public void PostUndo()
        {
			Throw_Change(PostUndoAction);
			this.Owner?.PostUndo();
		}

        public void PreRedo()
        {
			Throw_Change(PreRedoAction);
			this.Owner?.PreRedo();
		}

		/// <summary>
		/// Mirror of Undo: the pre-decrement selects the newest undone entry and moves it back out
		/// of the undone prefix.
		/// </summary>
		public object Redo(ResourceBase resourceContext)
        {
            if (null == resourceContext)
            {
                return null;
            }

            if (!this.contexts.TryGetValue(resourceContext, out UndoStackContext context))
            {
                return null;
            }

            if (0 < context.Index)
            {
                if (!(context.Stack.ElementAt(--context.Index) is IUndoRedoCommand cmd))
                {
                    return null;
                }

                var result = cmd.Redo();
				Throw_Change(RedoAction);

				return result;
            }

            return null;
        }

        public void PostRedo()
        {
			Throw_Change(PostRedoAction);
			this.Owner?.PostRedo();
		}

        /// <summary>
        /// Ignored while inactive or for a null command. A command with no Context is dropped
        /// without being stored.
        /// </summary>
        public void StoreUndoCommand(IUndoCommand _cmd)
        {
            if (!this.IsActive)
            {
                return;
            }

            if (null == _cmd)
            {
                return;
            }

            // Stack commands act on an existing history instead of being recorded themselves.
            if (_cmd is IUndoStackCommand cmd)
            {
                this.ProcessStackCommand(cmd, cmd.Context);
                return;
            }

            UndoStackContext context = null;

            if (_cmd.Context != null && !this.contexts.TryGetValue(_cmd.Context, out context))
            {
                context = new UndoStackContext();
                this.contexts[_cmd.Context] = context;
            }

            if (null == context)
            {
                return;
            }

            // A new command discards every undone entry, so redo is no longer possible. For
            // example, Index 2 removes the two newest entries.
            while (0 < context.Index)
            {
                context.Stack.RemoveAt(0);
                context.Index--;
            }

            context.Index = 0;
            // New commands go to the front, keeping index 0 as the newest.
            context.Stack.Insert(0, _cmd);

            //[UndoCollapse] support
            if (_cmd is IUndoRedoCommand undoRedo && undoRedo.PropertyLocator?.GetProperty()?.Item2?.IsDefined(typeof(UndoCollapseAttribute)) == true)
            {
                // Runs only after the insert, so the collapse sees the new command at index 0.
                ProcessStackCommand(new CollapseRepeatedUndoCommand(0), _cmd.Context);
            }

            Throw_Change(NewUndoAction);
        }

        private void ProcessStackCommand(IUndoStackCommand _cmd, ResourceBase _context)
        {
            // Does nothing for a resource with no history yet.
            if (!this.contexts.TryGetValue(_context, out var context))
            {
                return;
            }

            _cmd.Perform(context);
        }


        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
            new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// Defaults the sender to this stack. Local watchers are notified before the change is
        /// forwarded to Owner.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = false)
        {
            if (_object == null)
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
}
