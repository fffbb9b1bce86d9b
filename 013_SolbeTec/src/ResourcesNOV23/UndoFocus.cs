/*
 * Holds a command string and a read-only list of resources, both fixed at construction.
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{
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
