/*
 * Pairs a command name with a read-only list of resources, both fixed once the constructor has
 * run.
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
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
