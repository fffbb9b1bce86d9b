using System;
using System.Linq;

namespace SolbeTec.Resources
{
	public class UndoActionCommand : IUndoRedoCommand
	{
		public ResourceBase Context
		{
			get
			{
				// Uses the first resource in the focus; null when it holds none.
				return mObject == null ? null : mObject.Ids.FirstOrDefault();
			}
		}

		#region ** Constructors & Setup
		public UndoActionCommand(string _description, UndoFocus _object, Action _undo, Action _redo)
		{
			mDescription = _description;
			mObject = _object;
			UndoAction = _undo;
			RedoAction = _redo;
		}
		#endregion

		#region ** Overloaded
		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Undo()
		{
			UndoAction();
			return mObject;
		}

		/// <summary>
		/// Return the undo information 
		/// </summary>
		/// <returns></returns>
		public object Redo()
		{
			RedoAction();
			return mObject;
		}
		#endregion

		#region ** Info
		/// <summary>
		/// Accessor for the name of the property last modified
		/// (not currently Serialised)
		/// </summary>
		public String Description
		{
			get { return mDescription; }
		}

		/// <summary>
		/// Always null. If this is populated, other undo code will assume it is undoing a specific property...
		/// </summary>
		public ResourceLocator PropertyLocator
		{
			// A command with a locator would be taken as a single-property edit by other undo
			// code.
			get { return null; }
		}

		/// <summary>
		/// Prevent the Description from being serialized
		/// </summary>
		/// <returns></returns>
		public bool ShouldSerializeDescription()
		{
			return false;
		}
		#endregion

		#region ** Internals
		private readonly string mDescription;
		UndoFocus mObject;

		Action UndoAction, RedoAction;
		#endregion
	}
}
