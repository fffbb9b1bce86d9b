/*
 * Keeps a separate undo history for each resource as an UndoStackContext, whose list holds the
 * newest command at position 0 and whose Index counts how many of the newest commands are undone.
 * StoreUndoCommand drops any undone commands before inserting a new one. Undo applies the command
 * at Index and moves Index up, and Redo moves Index down and reapplies that command. The Pre and
 * Post methods only raise notifications and forward to Owner. Each change is announced through
 * Throw_Change, first to local watchers and then to Owner.
 */
#pragma warning disable 0414
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Linq;
using SolbeTec.Inspector23LTS22;


namespace SolbeTec.ResourcesLTS22 {
	public sealed class UndoStack
	{
		public const string PreUndoAction = "PreUndo";
		public const string UndoAction = "Undo";
		public const string PostUndoAction = "PostUndo";
		public const string PreRedoAction = "PreRedo";
		public const string RedoAction = "Redo";
		public const string PostRedoAction = "PostRedo";
		public const string NewUndoAction = "NewUndoAction";
		public const string UndoSystemActive = "UndoSystemActive";

		/// <summary>
		/// An entry is created only when a command with that Context is stored, and Clear removes
		/// it whole.
		/// </summary>
		private readonly Dictionary<ResourceBase, UndoStackContext> contexts = new Dictionary<ResourceBase, UndoStackContext>();

		bool mIsActive;

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { set; get; }

		public bool EventsSuppressed { get; set; }

		/// <summary>
		/// Setting IsActive raises UndoSystemActive even if the value is unchanged. While it is
		/// false, StoreUndoCommand ignores commands and CanUndo and CanRedo report false, but Undo
		/// and Redo still run.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return this.mIsActive;
			}
			set
			{
				this.mIsActive = value;
				Throw_Change(UndoStack.UndoSystemActive);
			}
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		//This method iterates through a single stack
		public IEnumerable<IUndoCommand> ReadStack(ResourceBase resourceContext)
		{
			if (resourceContext != null)
			{
				UndoStackContext stackContext;
				if (!contexts.TryGetValue(resourceContext, out stackContext))
				{
					yield break;
				}
				foreach (var command in stackContext.Stack)
				{
					yield return command;
				}
			}
		}

		//This method returns the index of a single stack
		public int GetIndex(ResourceBase resourceContext)
		{
			if (resourceContext == null)
			{
				return 0;
			}
			UndoStackContext stackContext;
			if (!contexts.TryGetValue(resourceContext, out stackContext))
			{
				return 0;
			}
			return stackContext.Index;
		}


		public bool CanUndo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
			{
				return false;
			}
			UndoStackContext stackContext;
			if (!contexts.TryGetValue(resourceContext, out stackContext))
			{
				return false; ;
			}
			// Example: with three stored commands and Index 1, the command at position 1 is next
			// to undo, so this stays true until Index reaches 3.
			return this.IsActive
					&& stackContext.Stack.Count > 0
					&& stackContext.Index < stackContext.Stack.Count;
		}

		public bool CanRedo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
			{
				return false;
			}
			UndoStackContext stackContext;
			if (!this.contexts.TryGetValue(resourceContext, out stackContext))
			{
				return false;
			}
			return this.IsActive && stackContext.Index > 0;
		}

		public bool SaveStack(string _path)
		{
			return false;
		}

		public void LoadStack(string _path)
		{
		}

		public bool Remove(IUndoCommand _cmd)
		{
			// Commands are looked up by their own Context. Removing one that sat before Index
			// lowers Index by one, so the undo and redo positions stay in step.
			if (_cmd == null || !contexts.TryGetValue(_cmd.Context, out UndoStackContext stackContext))
			{
				return false;
			}
			// The position is taken before the removal, because afterwards IndexOf can no longer
			// find the command.
			var position = stackContext.Stack.IndexOf(_cmd);
			var removed = stackContext.Stack.Remove(_cmd);
			if (removed)
			{
				if (position < stackContext.Index)
				{
					stackContext.Index--;
				}
				Throw_Change(UndoStack.NewUndoAction);
			}
			return removed;
		}

		public bool Clear(ResourceBase resourceContext, bool _force = false)
		{
			// Without _force nothing is cleared while the system is inactive; the method returns
			// true even when the resource had no history.
			if (!_force && !IsActive)
			{
				return false;
			}
			contexts.Remove(resourceContext);
			Throw_Change(UndoStack.NewUndoAction);
			return true;
		}

		public void PreUndo()
		{
			Throw_Change(UndoStack.PreUndoAction);
			Owner?.PreUndo();
		}


		public object Undo(ResourceBase resourceContext)
		{
			if (resourceContext != null)
			{
				UndoStackContext stackContext;
				if (!contexts.TryGetValue(resourceContext, out stackContext))
				{
					return null;
				}
				if (stackContext.Stack.Count != stackContext.Index)
				{
					// Index moves past the command before it is checked, so a command that is not
					// IUndoRedoCommand is skipped and still counted as undone.
					var undo = stackContext.Stack.ElementAt(stackContext.Index++) as IUndoRedoCommand;
					if (undo == null)
					{
						return null;
					}
					var result = undo.Undo();
					Throw_Change(UndoStack.UndoAction);

					return result;
				}
				return null;
			}
			return null;

		}

		public void PostUndo()
		{
			Throw_Change(UndoStack.PostUndoAction);
			Owner?.PostUndo();
		}

		public void PreRedo()
		{
			Throw_Change(UndoStack.PreRedoAction);
			Owner?.PreRedo();
		}

		public object Redo(ResourceBase resourceContext)
		{
			if (resourceContext != null)
			{
				UndoStackContext stackContext;
				if (!contexts.TryGetValue(resourceContext, out stackContext))
				{
					return null;
				}
				if (stackContext.Index > 0)
				{
					// Index drops first, so with Index 2 the command at position 1 is reapplied
					// and Index becomes 1.
					var redo = stackContext.Stack.ElementAt(--stackContext.Index) as IUndoRedoCommand;
					if (redo == null)
						return null;

					var result = redo.Redo();
					Throw_Change(UndoStack.RedoAction);
					return result;
				}
				return null;
			}
			return null;
		}

		public void PostRedo()
		{
			Throw_Change(UndoStack.PostRedoAction);
			Owner?.PostRedo();
		}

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
			if (_cmd is IUndoStackCommand compositeCmd)
			{
				this.ProcessStackCommand(compositeCmd, compositeCmd.Context);
			}
			else
			{
				UndoStackContext stackContext = null;
				// A command without a Context leaves stackContext null and is discarded below.
				if (_cmd.Context != null && !contexts.TryGetValue(_cmd.Context, out stackContext))
				{
					stackContext = new UndoStackContext();
					contexts[_cmd.Context] = stackContext;
				}

				if (stackContext == null)
					return;

				// Undone commands sit at the front, so removing the first Index entries discards
				// the redo branch; with Index 2 the two newest go and Index ends at 0.
				while (stackContext.Index > 0)
				{
					//delete any "forward" items!
					stackContext.Stack.RemoveAt(0);
					stackContext.Index--;
				}
				stackContext.Index = 0;
				stackContext.Stack.Insert(0, _cmd);

				if (_cmd is IUndoRedoCommand redoCmd)
				{
					// When the changed property carries UndoCollapseAttribute, a
					// CollapseRepeatedUndoCommand starting at position 0 runs on this history
					// right after the insert.
					if (redoCmd.PropertyLocator?.GetProperty()?.Item2.IsDefined(typeof(UndoCollapseAttribute)) == true)
					{
						ProcessStackCommand(new CollapseRepeatedUndoCommand(0), _cmd.Context);
					}
				}

				Throw_Change(UndoStack.NewUndoAction);
			}
		}

		private void ProcessStackCommand(IUndoStackCommand _cmd, ResourceBase _context)
		{
			// A composite command does nothing for a resource with no history yet, because this
			// path never creates one.
			if (!contexts.TryGetValue(_context, out UndoStackContext stackContext))
			{
				return;
			}
			_cmd.Perform(stackContext);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = false)
		{
			// When no object is passed, this stack is the sender; _property defaults to the
			// calling member's name.
			if (_object == null) _object = this;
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
