/*
 * Keeps a separate undo history for each resource and raises named change notifications around
 * undo and redo. Each resource maps to an UndoStackContext whose Stack holds commands newest first
 * at position 0. Index counts how many commands, counted from the top, are currently undone.
 * StoreUndoCommand inserts at the front, Undo and Redo move Index and run the command there, and
 * stack commands operate on a context directly. Every state change goes through Throw_Change,
 * which notifies local watchers and then forwards to Owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	public sealed class UndoStack
	{
		/// <summary>
		/// Holds one history per resource. A context is created on the first ordinary command
		/// stored for that resource.
		/// </summary>
		private readonly Dictionary<ResourceBase, UndoStackContext> contexts = new Dictionary<ResourceBase, UndoStackContext>();
		/// <summary>
		/// Watcher callbacks keyed by property name, managed through the Changeable helpers below.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// These names are passed to Throw_Change, so a watcher can subscribe to one phase of undo
		/// or redo.
		/// </summary>
		public const string PreUndoAction = "PreUndo";
		public const string UndoAction = "Undo";
		public const string PostUndoAction = "PostUndo";
		public const string PreRedoAction = "PreRedo";
		public const string RedoAction = "Redo";
		public const string PostRedoAction = "PostRedo";
		public const string NewUndoAction = "NewUndoAction";
		public const string UndoSystemActive = "UndoSystemActive";

		[InspectableIgnore, UndoDisable, IgnoreDataMember]
		public IChangeable Owner { get; set; }

		public bool EventsSuppressed { get; set; } = false;

		private bool mIsActive = false;

		public bool IsActive
		{
			get
			{
				return mIsActive;
			}

			set
			{
				// The setter raises UndoSystemActive even when the value does not change.
				mIsActive = value;
				Throw_Change(UndoSystemActive);
			}
		}

		/// <summary>
		/// Yields commands lazily, newest first. A null or unknown resource gives an empty
		/// sequence.
		/// </summary>
		public IEnumerable<IUndoCommand> ReadStack(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				yield break;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				yield break;

			foreach (var cmd in context.Stack)
			{
				yield return cmd;
			}
		}

		public int GetIndex(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return 0;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				return 0;

			return context.Index;
		}

		public bool CanUndo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return false;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				return false;
			
			// Undo needs a command at position Index that is not yet undone. With Count 3 and
			// Index 3, every command is already undone and this returns false.
			return IsActive && 0 < context.Stack.Count && context.Index < context.Stack.Count;
		}

		public bool CanRedo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return false;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				return false;
			
			// Redo needs at least one undone command, which means Index must be above 0.
			return IsActive && 0 < context.Index;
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
			UndoStackContext context;
			if ((_cmd == null) || !contexts.TryGetValue(_cmd.Context, out context))
				return false;
			
			// pos is read before removal so Index can be shifted. With Index 2, removing the
			// command at position 0 leaves Index at 1, which still points at the same next command
			// to undo.
			int pos = context.Stack.IndexOf(_cmd);
			bool ret = context.Stack.Remove(_cmd);
			if (ret && pos < context.Index)
				context.Index--;
			if (ret)
				Throw_Change(NewUndoAction);

			return ret;
		}

		public bool Clear(ResourceBase resourceContext, bool _force = false)
		{
			if (!_force && !IsActive)
				return false;

			// Drops the resource's whole history. It is refused while inactive unless forced, and
			// NewUndoAction is raised even when the resource had no history.
			contexts.Remove(resourceContext);
			Throw_Change(NewUndoAction);
			
			return true;
		}

		public void PreUndo()
		{
			Throw_Change(PreUndoAction);

			// NOTE: broadcast so that things like the serialise docking system, can update their
			// state to be in sync with everything else in the editor
			Owner?.PreUndo();
		}

		public object Undo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return null;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				return null;

			// Unlike CanUndo, this does not check IsActive. Given Stack [C, B, A] and Index 0, it
			// undoes C and leaves Index at 1.
			if (context.Stack.Count != context.Index)
			{
				// Index advances even when the element is not an IUndoRedoCommand; in that case
				// nothing runs and null is returned.
				if ((context.Stack.ElementAt(context.Index++) as IUndoRedoCommand) is { } cmd)
				{
					object owner = cmd.Undo();
					Throw_Change(UndoAction);
					return owner;
				}
			}

			return null;
		}

		public void PostUndo()
		{
			Throw_Change(PostUndoAction);
			
			// NOTE: broadcast so that things like the serialise docking system, can update their
			// state to be in sync with everything else in the editor
			Owner?.PostUndo();
		}

		public void PreRedo()
		{
			Throw_Change(PreRedoAction);

			// NOTE: broadcast so that things like the serialise docking system, can update their
			// state to be in sync with everything else in the editor
			Owner?.PreRedo();
		}

		public object Redo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return null;
			
			UndoStackContext context;
			if (!contexts.TryGetValue(resourceContext, out context))
				return null;
			
			if (0 < context.Index)
			{
				// Index is decremented before the read, so the most recently undone command is
				// redone. From Index 1 in the example above, C is redone and Index returns to 0.
				if ((context.Stack.ElementAt(--context.Index) as IUndoRedoCommand) is { } cmd)
				{
					object owner = cmd.Redo();
					Throw_Change(RedoAction);
					return owner;
				}
			}

			return null;
		}

		public void PostRedo()
		{
			Throw_Change(PostRedoAction);
			
			// NOTE: broadcast so that things like the serialise docking system, can update their
			// state to be in sync with everything else in the editor
			Owner?.PostRedo();
		}

		public void StoreUndoCommand(IUndoCommand _cmd)
		{
			// Nothing is recorded while the system is inactive or when the command is null.
			if (!IsActive)
				return;

			if (_cmd == null)
				return;

			if (_cmd is IUndoStackCommand stackCmd)
			{
				// A stack command is not recorded. It acts on its resource's existing context, and
				// ProcessStackCommand ignores a resource with no history.
				ProcessStackCommand(stackCmd, stackCmd.Context);
				return;
			}

			// Find existing undo stack
			UndoStackContext context = null;
			// A command without a Context is dropped, because context stays null.
			if ((_cmd.Context != null) && !contexts.TryGetValue(_cmd.Context, out context))
			{
				context = new UndoStackContext();
				contexts[_cmd.Context] = context;
			}

			if (context == null)
				return;

			// Remove all items after "Index" (like a "Redo" would do)
			while (0 < context.Index)
			{
				// Discards the undone commands at the front. With Index 2 the two newest entries
				// go, so redo history is lost once a new command arrives.
				context.Stack.RemoveAt(0);
				context.Index--;
			}

			// Reset index
			context.Index = 0;

			// Insert command
			context.Stack.Insert(0, _cmd);

			// Keep undo stack small
			if (_cmd is IUndoRedoCommand redoCmd2)
			{
				// When the changed property carries UndoCollapseAttribute, a
				// CollapseRepeatedUndoCommand starting at position 0 runs against this context
				// right after the insert.
				if (redoCmd2.PropertyLocator?.GetProperty()?.Item2.IsDefined(typeof(UndoCollapseAttribute)) == true)
				{
					ProcessStackCommand(new CollapseRepeatedUndoCommand(0), _cmd.Context);
				}
			}

			// Broadcast "NewUndoAction"
			Throw_Change(NewUndoAction);
		}

		private void ProcessStackCommand(IUndoStackCommand _cmd, ResourceBase _context)
		{
			UndoStackContext context;
			if (!contexts.TryGetValue(_context, out context))
				return;
			
			_cmd.Perform(context);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = false)
		{
			// With no _property, CallerMemberName supplies the caller's name, and with no _object
			// the stack reports itself. Local watchers are notified before Owner.
			if (_object == null)
				_object = this;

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
