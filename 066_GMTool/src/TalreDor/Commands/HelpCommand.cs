/*
 * Prints usage text for commands. Parse treats the tokens after HELP as a command path; when none
 * resolves, the COMMAND argument selects one primary command or ALL. WriteCommandHelpInternal
 * recurses through subcommands, indenting one tab per level, and lists each argument with its
 * optional or default marker plus any extra lines from IAdditionalCommandDescription. The static
 * mCommandForHelp is shared state: Parse and WriteCommandHelp set it, and WriteHelp prints nothing
 * while it is set.
 */
using TalreDor.Library;

namespace TalreDor.Commands;

public class HelpCommand : ICommand, IAdditionalCommandDescription
{
    private static KeyValuePair<string, ICommand>? mCommandForHelp = null;
    private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
    {
        { "COMMAND", CommandArg.Optional("Command name of interest", "ALL") }
    };

    public string Description => "Display help";

    public string[] DescriptionAfterArgs => ["Alternatively, you can use the syntax like 'HELP COMMAND SUBCOMMAND' to get subcommand help."];

    public bool Parse(string[]? _params)
    {
        // For "HELP DEFAULTS SET", Parse receives [DEFAULTS, SET] and stores ("SET", DefaultSet);
        // the key is only the deepest name. Returning true makes GetCommand skip argument parsing,
        // so COMMAND=... is then ignored.
        mCommandForHelp = TalreDor.FindCommand(_params, TalreDor.PrimaryCommands);
        return mCommandForHelp != null;
    }

    public Dictionary<string, ICommand>? Commands => null;

    public Dictionary<string, CommandArg>? Args => mArgs;

    public bool Execute()
    {
        // Check for commandline specified command
        if (mCommandForHelp != null)
        {
            WriteCommandHelp(mCommandForHelp.Value.Key, mCommandForHelp.Value.Value);
            return true;
        }

        // GetCommand has already reset this to its default, ALL, unless the user or DEFAULTS SET
        // supplied another; uppercasing makes "all" match too.
        String commandFilter = mArgs["COMMAND"].Value.ToUpper();
        if ("ALL" == commandFilter)
        {
            WriteHelp();
            return true;
        }

        if (TalreDor.PrimaryCommands.TryGetValue(commandFilter, out ICommand? foundCommand))
        {
            WriteCommandHelp(commandFilter, foundCommand);
            return true;
        }

        Console.WriteLine(commandFilter + " not found");
        return false;
    }

    public static void WriteCommandHelp(string _commandName, ICommand _command)
    {
        // Recording the command here is what makes a later WriteHelp call return at once.
        mCommandForHelp = new KeyValuePair<string, ICommand>(_commandName, _command);
        WriteCommandHelpInternal(_commandName, _command, 0);
    }

    internal static void WriteCommandHelpInternal(String _name, ICommand _command, int _depth)
    {
        if (_command == null)
        {
            return;
        }

        String indent = new string('\t', _depth);

        bool hasArgs = null != _command.Args;
        bool hasCommands = null != _command.Commands;

        // At top level a command with arguments or subcommands gets an underlined heading; one
        // with arguments but no subcommands also prints its bare name as the usage line.
        if (0 == _depth)
        {
            Console.WriteLine();
            if (hasArgs || hasCommands)
            {
                ConsoleWriter.WriteUnderlined(indent + _name + " - " + _command.Description);
                if (!hasCommands)
                {
                    Console.WriteLine(indent + _name);
                }
            }
            else
            {
                Console.WriteLine(indent + _name + " - " + _command.Description);
            }
        }
        else
        {
            // Nested entries print the description, then the full path, for example "DEFAULTS GET"
            // indented by one tab.
            Console.WriteLine(_command.Description);
            Console.WriteLine(indent + _name);
        }

        // Writeout Args
        if (hasArgs && null != _command.Args)
        {
            foreach (KeyValuePair<String, CommandArg> arg in _command.Args)
            {
                String optionalMarker = "";
                if (arg.Value.IsOptional)
                {
                    // A whitespace-only default shows just " (Optional) "; COMMAND on HELP prints
                    // as "COMMAND = <Command name of interest> (Optional, default = ALL) ".
                    String defaultText = arg.Value.UserDefault ?? arg.Value.Default;
                    optionalMarker = String.IsNullOrWhiteSpace(defaultText)
                        ? " (Optional) "
                        : " (Optional, default = " + defaultText + ") ";
                }

                Console.WriteLine(indent + "\t" + arg.Key + " = <" + arg.Value.Description + ">" + optionalMarker);
            }
        }

        if (_command is IAdditionalCommandDescription additionalDescriptionCommand)
        {
            string[] additionalStrings = additionalDescriptionCommand.DescriptionAfterArgs;
            if (additionalStrings.Length > 0)
            {
                Console.WriteLine();
                foreach (string text in additionalStrings)
                {
                    Console.WriteLine(indent + "\t" + text);
                }
            }
        }

        // Writeout Commands (Recursive)
        if (hasCommands && null != _command.Commands)
        {
            foreach (KeyValuePair<String, ICommand> command in _command.Commands)
            {
                // The child key is appended to the parent path and indented one level deeper.
                WriteCommandHelpInternal(_name + " " + command.Key, command.Value, _depth + 1);
            }
        }
    }

    public static void WriteHelp()
    {
        // After any command's help has been written, the full list is suppressed, for example
        // after GetCommand has printed help for a missing argument.
        if (mCommandForHelp != null)
        {
            return;
        }

        Console.WriteLine("Available Commands:");

        foreach (KeyValuePair<String, ICommand> command in TalreDor.PrimaryCommands)
        {
            WriteCommandHelp(command.Key, command.Value);
        }

        Console.WriteLine("Arguments must be defined unless optional, but can be in any order, and do not need to be specified upper case.");
        Console.WriteLine("For Example:");
        Console.WriteLine("\t" + TalreDor.Name + " <Command> <SubCommand> <SubCommand> name=MyName DeStInAtIoN=\"/path/to/destination/file\"");
    }
}
