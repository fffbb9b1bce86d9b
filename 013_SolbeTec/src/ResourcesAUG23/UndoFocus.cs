using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// A class that stores what GameMaker should focus after calling
	/// the <see cref="UndoStack"/>'s Undo or Redo methods.
	/// </summary>
	public sealed class UndoFocus
	{
		/// <summary>
		/// The undo command that was processed.
		/// </summary>
		public string Command { get; }
		
		/// <summary>
		/// The resources that GameMaker should focus after the Undo or Redo event occurs.
		/// If the list's count is equal to 0, GameMaker should attempt to gather focus
		/// based on the undo command. Do not bother defining many IDs if they are
		/// easily attainable through the command string.
		/// </summary>
		public IReadOnlyList<ResourceBase> Ids { get; }

		/// <summary>
		/// Ids is stored as given; an empty list tells the focus logic to work it out from Command.
		/// </summary>
		public UndoFocus(string command, IReadOnlyList<ResourceBase> ids)
		{
			Command = command;
			Ids = ids;
		}
	}
}
