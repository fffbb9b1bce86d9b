/*
 * Groups the prefab subcommands under one parent command: a static, case-insensitive table maps
 * the single name RESTORE to a PrefabsRestoreCommand.
 */
using GMTool.Commands;
using System.Diagnostics.CodeAnalysis;


namespace ProjectTool.Commands.Prefabs
{
    [ExcludeFromCodeCoverage]
    internal class PrefabsCommands : ICommand
    {
        public string Description => "Prefabs commands";

        public bool Parse(string[] _params) => false;

        /// <summary>
        /// Lookup ignores case, so "restore" reaches the same shared instance.
        /// </summary>
        private static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
        {
            { "RESTORE", new PrefabsRestoreCommand() }
        };
        public Dictionary<string, ICommand> Commands => mCommands;

        public Dictionary<string, CommandArg> Args => null;

        /// <summary>
        /// Running the parent alone only prints the PREFABS help and returns an already-completed
        /// false result.
        /// </summary>
        public Task<bool> Execute()
        {
            GMTool.Commands.HelpCommand.WriteCommandHelp("PREFABS", this);
            return Task.FromResult(false);
        }
    }
}
