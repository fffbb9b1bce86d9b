using System;
using System.Threading.Tasks;
using GMTool.Library;

namespace GMTool.Commands
{
    /// <summary>
    /// Provides a way to invoke the Command Line Interface, which most of the application is geared towards
    /// </summary>
    public class CLICommand : LeafCommand, ICommandNotForCLI, ICommandNotForScript, ICommandNotForMCP
    {
        public override string Description => "Command Line Interface";

        public override async Task<bool> Execute()
        {
            // The interface mode is set before reading input, so commands run from this prompt see
            // CLI.
            GMTool.Interface = GMTool.ToolInterface.CLI;

            string? input;
            // Loops until ProcessCommands is cleared, for example by ExitCommand.
            while (GMTool.ProcessCommands)
            {
                Console.Write("|> ");
                
                input = Console.ReadLine();

                // ReadLine returns null at end of input; it ends the loop.
                if (input == null) break;

                if (GMTool.EchoCommands) ConsoleWriter.WriteLine(input);

                if (!string.IsNullOrWhiteSpace(input))
                {
                    var command = GMTool.GetCommand(ScriptCommand.ConvertLineToParams(input),
                        GMTool.PrimaryCommands);

                    // Checked before execution; continue skips the Successful/Failed line.
                    if (command is ICommandNotForCLI)
                    {
                        ConsoleWriter.WriteLine("Command not available for use on this command line.");
                        continue;
                    }
                    
                    // An unrecognised command yields null and is reported as Failed.
                    var success = command != null && await command.Execute();
                    ConsoleWriter.WriteLine("Command " + (success ? "Successful" : "Failed"));
                }
            }
            
            return true;
        }
    }
}
