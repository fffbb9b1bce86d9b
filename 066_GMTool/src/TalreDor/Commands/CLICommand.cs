namespace TalreDor.Commands;

/// <summary>
/// Interactive prompt: each line read from the console runs as a command until an EXIT command
/// clears ProcessCommands.
/// </summary>
public class CLICommand : ICommand
{
    public virtual String Description
    {
        get { return "Command Line Interface"; }
    }

    public virtual bool Parse(String[]? _params)
    {
        return false;
    }

    public virtual Dictionary<String, ICommand>? Commands
    {
        get { return null; }
    }

    public virtual Dictionary<String, CommandArg>? Args
    {
        get { return null; }
    }

    public virtual bool Execute()
    {
        TalreDor.IsOneShot = false;

        // Read stdin and send to the program as if it was the commandline
        String cmds = "";
        while (TalreDor.ProcessCommands)
        {
            Console.Write("|> ");
            // ReadLine returns null at end of input, which ends the prompt just as EXIT would.
            cmds = Console.ReadLine();

            if (null == cmds)
            {
                break;
            }

            if (TalreDor.EchoCommands)
            {
                Console.WriteLine(cmds);
            }

            ICommand? cmd = TalreDor.GetCommand(ScriptCommand.ConvertLineToParams(cmds), TalreDor.PrimaryCommands);
            // Running the prompt from inside itself would nest a second loop, so it is refused.
            if (cmd == this)
            {
                Console.WriteLine("Don't be silly...");
            }
            else
            {
                // An unknown or unparsable line counts as a failed command.
                bool success = cmd?.Execute() ?? false;
                Console.WriteLine("Command " + (success ? "Successful" : "Failed"));
            }
        }

        return true;
    }
}
