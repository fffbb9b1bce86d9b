using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Stores, per resource, a stack of UndoCommands that can be undone and re-done.
	/// Each stack is stored like this: [0][1][2][3][4][5] Index = 0
	/// If you press undo, index counts upwards by one each time. Everything below the index has been undone.
	/// If you press redo instead, index counts back down by one each time.
	/// If you then make a change, all undone commands are removed from the stack and
	/// the change is inserted at the front of the stack.
	/// </summary>
	public sealed class UndoStack
	{
		public const string PreUndoAction   = "PreUndo";
		public const string UndoAction      = "Undo";
		public const string PostUndoAction  = "PostUndo";
		public const string PreRedoAction   = "PreRedo";
		public const string RedoAction      = "Redo";
		public const string PostRedoAction  = "PostRedo";
		public const string NewUndoAction   = "NewUndoAction";
		public const string UndoSystemActive= "UndoSystemActive";
		
		/// <summary>
		/// Keyed by resource, so every resource keeps its own independent history and index.
		/// </summary>
		private readonly Dictionary<ResourceBase, UndoStackContext> contexts = new Dictionary<ResourceBase, UndoStackContext>();
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
		
		private bool        mIsActive;

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable  Owner { get; set; }
		public bool         EventsSuppressed { get; set; }
		/// <summary>
		/// Every assignment raises UndoSystemActive, even when the value does not change.
		/// </summary>
		public bool         IsActive { get { return mIsActive; } set { mIsActive = value; Throw_Change(UndoSystemActive, null, false); } }

		public IEnumerable<IUndoCommand> ReadStack(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				yield break;
			
			if (!contexts.TryGetValue(resourceContext, out var context))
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
			
			if (!contexts.TryGetValue(resourceContext, out var context))
				return 0;
			
			return context.Index;
		}
		
		public bool CanUndo(ResourceBase resourceContext)	{ 
			if (resourceContext == null)
				return false;
			
			if (!contexts.TryGetValue(resourceContext, out var context))
				return false;

			// Index equal to Count means every stored command has already been undone.
			return IsActive && 0 < context.Stack.Count && context.Index < context.Stack.Count;
		}
		public bool CanRedo(ResourceBase resourceContext)	{
			if (resourceContext == null)
				return false;
			
			if (!contexts.TryGetValue(resourceContext, out var context))
				return false;

			// Index counts undone commands at the front of the stack, so any positive Index can be
			// redone.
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
			// A command whose Context has no stack is reported as not removed.
			if (_cmd == null || !contexts.TryGetValue(_cmd.Context, out var context))
				return false;
			
			// Index is lowered when an undone command (below Index) is removed, so the next
			// undo or redo still reaches the same command.
			var pos = context.Stack.IndexOf(_cmd);
			var ret = context.Stack.Remove(_cmd);
			if (ret && pos < context.Index)
				--context.Index;
			
			if (ret)
				Throw_Change(NewUndoAction);
			
			return ret;
		}

		public bool Clear(ResourceBase resourceContext, bool _force = false)
		{
			if (!_force && !IsActive)
				return false;

			// With no recorded changes the stack is dropped entirely; the next stored command for
			// this resource creates a fresh context.
			contexts.Remove(resourceContext);
			Throw_Change(NewUndoAction);
			return true;
		}

		public void PreUndo()
		{ 
			Throw_Change(PreUndoAction);
			Owner?.PreUndo();
		}

		public object Undo(ResourceBase resourceContext)
		{
			if (resourceContext == null)
				return null;
			
			if (!contexts.TryGetValue(resourceContext, out var context))
				return null;
			
			if (context.Stack.Count != context.Index)
			{
				// The post-increment moves Index even when the command is not an IUndoRedoCommand,
				// so such a command is skipped and nothing is raised.
				if (context.Stack.ElementAt(context.Index++) is not IUndoRedoCommand undoRedoCommand)
				{
					return null;
				}
				var retObject = undoRedoCommand.Undo();
				Throw_Change(UndoAction);
				return retObject;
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
			if (resourceContext == null)
				return null;
			
			if (!contexts.TryGetValue(resourceContext, out var context))
				return null;
			
			if (context.Index > 0)
			{
				// Index is decremented before the lookup so it points at the most recently undone
				// command; a non-redoable command is stepped over the same way.
				if (context.Stack.ElementAt(--context.Index) is not IUndoRedoCommand undoRedoCommand)
				{
					return null;
				}
				var retObject = undoRedoCommand.Redo();
				Throw_Change(RedoAction);
				return retObject;
			}

			return null;
		}

		public void PostRedo()
		{ 
			Throw_Change(PostRedoAction);
			Owner?.PostRedo();
		}
		
		public void StoreUndoCommand(IUndoCommand _cmd)
		{
			if (!IsActive)
				return;

			if (_cmd == null)
				return;
			
			// Commands implementing IUndoStackCommand handle their own stack context processing:
			if (_cmd is IUndoStackCommand stackCommand)
			{
				ProcessStackCommand(stackCommand, stackCommand.Context);
				return;
			}
			
			// Undo commands must have an owner; commands without one are not stored.
			UndoStackContext context = null;
			// A null Context leaves context null, so the command is dropped below.
			if (_cmd.Context != null && !contexts.TryGetValue(_cmd.Context, out context))
			{
				context = new UndoStackContext();
				contexts[_cmd.Context] = context;
			}

			if (context == null)
				return;

			// Undone commands sit at the front, so removing Index elements from position 0
			// discards exactly the redo history. Example: Count 6, Index 2 leaves 4 commands.
			while (0 < context.Index)
			{
				context.Stack.RemoveAt(0);
				--context.Index;
			}

			context.Index = 0;
			// Newest command always goes to position 0 with Index 0, matching CanUndo and Undo.
			context.Stack.Insert(0, _cmd);

			if (_cmd is IUndoRedoCommand redoCommand)
			{
				var property = redoCommand.PropertyLocator?.GetProperty();
				// Properties marked UndoCollapse trigger a collapse pass on the just-inserted
				// command at position 0.
				if (property?.Item2.IsDefined(typeof(UndoCollapseAttribute)) ?? false)
				{
					ProcessStackCommand(new CollapseRepeatedUndoCommand(0), _cmd.Context);
				}
			}
				
			Throw_Change(NewUndoAction);
		}

		private void ProcessStackCommand(IUndoStackCommand _cmd, ResourceBase _context)
		{
			// The command can't do anything if its owner can't be found
			if (!contexts.TryGetValue(_context, out var context))
				return;
			
			_cmd.Perform(context);
		}
		
		public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = false)
		{
			// Listeners receive the stack itself when no explicit sender is given.
			if (_object == null)
				_object = this;

			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			// Events are forwarded to the owner after local watchers, passing the dirty flag
			// through.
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
	/// A record of an undo command's distance along the Undo/Redo stack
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
}
