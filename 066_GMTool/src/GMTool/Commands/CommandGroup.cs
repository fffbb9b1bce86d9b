using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    /// <summary>
    /// Used to provide information about a family of commands but with no unique ability to run itself
    /// </summary>
    public abstract class CommandGroup : ICommand, IGroupCommand
    {
        public abstract string Description { get; }
        public abstract (string, ICommand)[] Group { get; }

        // This command has no args of its own, only sub commands
        bool ICommand.Parse(string[] _params)
        {
            // Always false: a group has no arguments of its own, only subcommands.
            return false;
        }

        private Dictionary<string, ICommand> m_commands;
        /// <summary>
        /// Built on first use and cached for the life of the instance.
        /// </summary>
        Dictionary<string, ICommand> ICommand.Commands
            => m_commands ?? (m_commands = BuildDictionary());

        Dictionary<string, CommandArg> ICommand.Args => null;

        /// <summary>
        /// Show help for the group, so the exec code isn't used at all for this command
        /// </summary>
        public Task<bool> Execute()
        {
            // Running a group on its own only prints help and reports failure.
            HelpCommand.WriteGroupCommandHelp(this);
            return Task.FromResult(false);
        }
        
        /// <summary>
        /// Requests each command returns a value for its PRIMARY command, and then builds a dictionary from that,
        /// so each command can decide what dictionary key to present to the user
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, ICommand> BuildDictionary()
        {
            // Keys are case-insensitive. Add throws on duplicate keys, including keys that differ
            // only in case.
            var result = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase);
            foreach (var (key, command) in Group)
                result.Add(key, command);
            
            return result;
        }
    }
}
