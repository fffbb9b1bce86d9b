using GMTool.Library;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    /// <summary>
    /// Provides a way to stop script execute and/or REPL CLI interpreter
    /// </summary>
    public class ExitCommand : LeafCommand, ICommandNotForMCP
    {
        public override string Description => "Exit the CLI or stop processing script";

        public override Task<bool> Execute()
        {
            // Clears the flag the CLI loop checks, so the loop ends after this command completes.
            GMTool.ProcessCommands = false;
            return Task.FromResult(true);
        }
    }
}
