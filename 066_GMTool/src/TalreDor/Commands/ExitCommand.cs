/*
 * Stops command processing by clearing the shared ProcessCommands flag, which both the interactive
 * prompt loop and the script runner check before continuing.
 */
namespace TalreDor.Commands;

public class ExitCommand : ICommand
{
    public String Description
    {
        get { return "Exit the CLI or stop processing script"; }
    }

    public bool Parse(String[]? _params)
    {
        return false;
    }

    public Dictionary<String, ICommand>? Commands
    {
        get { return null; }
    }

    public Dictionary<String, CommandArg>? Args
    {
        get { return null; } // We don't want args for exit
    }

    public bool Execute()
    {
        TalreDor.ProcessCommands = false;
        return true;
    }
}
