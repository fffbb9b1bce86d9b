/*
 * Static hub for the tool's shared state and command resolution. Initialise installs the command
 * table and global arguments and strips leading ECHO, ATTACH or QUIET tokens; Parse resolves and
 * runs one command and maps the outcome to exit code 0, 1 or 2. GetCommand, also used by the
 * prompt and by scripts, lets FindCommand walk nested command dictionaries token by token, then
 * either lets the command's Parse claim the tokens or resets its arguments and applies name=value
 * pairs, checking mandatory ones. Flags such as ProcessCommands, EchoCommands and Quiet are
 * mutable statics that commands read and set.
 */
using TalreDor.Commands;
using System.Linq;
using System.Text;

namespace TalreDor;

public static class TalreDor
{
    public static string Name
    {
        get { return "ProjectTool"; }
    }

    public static string Version { get; set; }

    public static string GitSha { get; set; } = string.Empty;

    // This gets set within the command class if we're parsing within the command
    public static bool ProcessCommands = true;

    /// <summary>
    /// Set by Initialise to the application's base directory.
    /// </summary>
    public static string ProgramPath = "";

    public static bool EchoCommands = false;
    public static bool Quiet = false;
    public static bool IsOneShot = true;

    public static Dictionary<string, ICommand> PrimaryCommands = new Dictionary<string, ICommand>();

    /// <summary>
    /// Until Initialise supplies an instance, its Args is null, so GlobalArguments is null and
    /// global arguments are skipped.
    /// </summary>
    private static GlobalArguments GlobalArgs = new GlobalArguments();
    public static Dictionary<string, CommandArg>? GlobalArguments
    {
        get { return GlobalArgs?.Args; }
    }

    public static string ResourcesListJson
    {
        // ?. only guards a null dictionary or a null value; a missing key throws from the
        // dictionary indexer.
        get { return GlobalArguments?["RESOURCETYPESPATH"]?.Value ?? ""; }
    }

    public static string PrefabsFolder
    {
        get { return GlobalArguments?["PREFABSFOLDER"]?.Value ?? ""; }
    }

    /// <summary>
    /// Must run before Parse so that the command table and global arguments are in place; returns
    /// the arguments left after the prefixes are removed.
    /// </summary>
    public static string[] Initialise(Dictionary<string, ICommand> _primaryCommands, GlobalArguments _globalArguments, string[] args)
    {
        PrimaryCommands = _primaryCommands;
        GlobalArgs = _globalArguments;
        ProgramPath = AppDomain.CurrentDomain.BaseDirectory;

        return FlushPrefixes(args);
    }

    public static int Parse(string[] _args)
    {
        try
        {
            // Null means either an unknown command or a failed argument check.
            ICommand? targetCommand = GetCommand(_args, PrimaryCommands);
            if (targetCommand != null)
            {
                if (targetCommand.Execute())
                {
                    if (!Quiet)
                        Console.WriteLine(Name + " Successful");

                    return 0;
                }
                
                if (!Quiet)
                    Console.WriteLine(Name + " Failed");

                return 1;
            }

            // When a missing argument already printed that command's help, mCommandForHelp is set
            // and this prints nothing more.
            HelpCommand.WriteHelp();
            return 1;
        }
        catch (Exception _ex)
        {
            Console.WriteLine("");
            Console.WriteLine(Name + " failed because of an internal program error:");
            Console.WriteLine("");
            Console.WriteLine(_ex.Message);
            Console.WriteLine("");
            Console.WriteLine(_ex.StackTrace);
            return 2;
        }
    }

    /// <summary>
    /// Each prefix must match the first token exactly, including case.
    /// </summary>
    private static (string, Action)[] Prefixes =
    [
        ("ECHO", () => EchoCommands = true),
        ("ATTACH", CallDebugger),
        ("QUIET", () => Quiet = true)
    ];

    private static string[] FlushPrefixes(string[] args)
    {
        // Cleared first, so each call starts with both flags off.
        EchoCommands = false;
        Quiet = false;

        // Prefixes may repeat and come in any order: [QUIET, ECHO, HELP] sets both flags and
        // returns [HELP].
        while (args.Length > 0)
        {
            int PreLoopArgsLength = args.Length;

            foreach (var prefix in Prefixes)
            {
                if (args[0] == prefix.Item1)
                {
                    prefix.Item2();
                    args = args[1..].ToArray();
                    break;
                }
            }

            // No prefix matched this pass, so the first remaining token is the command.
            if (args.Length == PreLoopArgsLength)
            {
                break;
            }
        }

        return args;
    }

    private static void CallDebugger()
    {
    }

    /// <summary>
    /// Finds the deepest command a token path names. For [DEFAULTS, GET, X], DEFAULTS matches and
    /// the search recurses into its Commands; GET matches and the recursion on [X] meets GET's null
    /// Commands and returns null, so ("GET", DefaultGet) is returned. Only the deepest key is kept,
    /// and tokens are uppercased before lookup.
    /// </summary>
    public static KeyValuePair<string, ICommand>? FindCommand(string[]? _params, Dictionary<string, ICommand> _commands)
    {
        // Only perform command search when params are available
        if (_params != null && 0 < _params.Length)
        {
            string param1 = _params[0].ToUpper();
            if (_commands?.TryGetValue(param1, out ICommand? command) ?? false)
            {
                // We've found a child command, continue searching for the real command
                KeyValuePair<string, ICommand>? foundCommand = FindCommand(_params.Skip(1).ToArray(), command.Commands);
                if (foundCommand != null)
                {
                    return new KeyValuePair<string, ICommand>(foundCommand.Value.Key, foundCommand.Value.Value);
                }
                // The next token was not a subcommand, so this level is the command.
                return new KeyValuePair<string, ICommand>(param1, command);
            }
        }

        // If we've got here, we haven't found a command
        return null;
    }

    /// <summary>
    /// With _findOnly the command is returned without Parse or argument handling.
    /// </summary>
    public static ICommand? GetCommand(string[]? _params, Dictionary<string, ICommand> _commands, bool _findOnly = false)
    {
        // Find the command and it's description
        KeyValuePair<string, ICommand>? foundCommand = FindCommand(_params, _commands);
        ICommand? targetCommand = foundCommand?.Value;
        if (targetCommand is null)
        {
            return null;
        }

        if (_findOnly)
        {
            return targetCommand;
        }

        // Only the first token is dropped, so a subcommand still sees its own name first, for
        // example [GET, ...]. A true result skips all argument handling, leaving Args at their
        // earlier values.
        bool success = targetCommand.Parse(_params?.Skip(1).ToArray());

        if (!success)
        {
            // If we've got here then we haven't parsed it, so we can check for arguments
            // We need to check for "=" so we can parse it
            if (targetCommand.Args != null)
            {
                // Reset to the default
                foreach ((string argName, CommandArg arg) in targetCommand.Args)
                {
                    // Resetting before applying stops values from an earlier prompt or script line
                    // carrying over; global arguments are reset only for commands that have Args.
                    arg.Reset();
                }

                if (GlobalArguments != null)
                {
                    // Reset to the default
                    foreach ((string argName, CommandArg arg) in GlobalArguments)
                    {
                        arg.Reset();
                    }
                }

                // Skip the first parameter so that we're down to the arguments
                for (int paramIndex = 1; paramIndex < (_params?.Length ?? 0); ++paramIndex)
                {
                    // Path tokens are scanned too, but without '=' they split into one part and
                    // are ignored.
                    string arg = _params![paramIndex];

                    // Here we handle the case of there being a space after the '='
                    if (arg.EndsWith('='))
                    {
                        if (paramIndex + 1 < (_params?.Length ?? 0))
                        {
                            arg += _params[paramIndex + 1];
                        }
                    }

                    // Now we can process the parameter
                    string[] argSplit = arg.Split('=');

                    // A token with more than one '=' is skipped without a message.
                    if (2 == argSplit.Length)
                    {
                        string argName = argSplit[0].ToUpper();
                        string argValue = argSplit[1];

                        // A command's own argument wins over a global argument of the same name.
                        if (targetCommand.Args.TryGetValue(argName, out CommandArg? value))
                        {
                            value.Value = argValue;
                        }
                        else if (GlobalArguments?.TryGetValue(argName, out CommandArg? globalValue) ?? false)
                        {
                            globalValue.Value = argValue;
                        }
                        else
                        {
                            Console.WriteLine("Ignoring Argument: " + argName);
                        }
                    }
                }

                success = true;
                foreach ((string key, CommandArg value) in targetCommand.Args)
                {
                    // Whitespace-only counts as missing, and the command's help is printed once
                    // for each missing argument.
                    if (String.IsNullOrWhiteSpace(value.Value) && !value.IsOptional)
                    {
                        success = false;
                        Console.WriteLine("Missing Argument: " + key);
                        HelpCommand.WriteCommandHelp(foundCommand?.Key, foundCommand?.Value);
                    }
                }
            }
            else
            {
                // No args to parse
                success = targetCommand != null;
            }
        }
        

        if (success)
        {
            return targetCommand;
        }

        return null;
    }

    /// <summary>
    /// Builds Name@Version+GitSha, leaving out any empty part; Version "V" and GitSha "S" give
    /// "ProjectTool@V+S".
    /// </summary>
    public static string GetFullNameAndVersion()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(TalreDor.Name);

        if (!String.IsNullOrEmpty(TalreDor.Version))
        {
            sb.Append('@');
            sb.Append(TalreDor.Version);
        }

        if (!String.IsNullOrEmpty(TalreDor.GitSha))
        {
            sb.Append('+');
            sb.Append(TalreDor.GitSha);
        }

        return sb.ToString();
    }
}
