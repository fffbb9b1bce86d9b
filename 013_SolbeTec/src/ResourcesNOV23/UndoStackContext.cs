/*
 * Holds one resource's undo history: commands newest first, with Index counting the undone ones.
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{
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
