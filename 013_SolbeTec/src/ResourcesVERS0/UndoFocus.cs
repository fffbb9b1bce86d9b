/*
 * Immutable pair of a command string and a read-only list of resources, both set once.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public sealed class UndoFocus
    {
        public string Command { get; }

        public IReadOnlyList<ResourceBase> Ids { get; }

        public UndoFocus(string command, IReadOnlyList<ResourceBase> ids)
        {
            this.Command = command;
            this.Ids = ids;
        }
    }
}
