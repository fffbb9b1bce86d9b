using GMTool.Commands;
using System.Text;
using GMTool.Library;

#nullable enable
namespace GMTool;

public static class GMTool
{
  public static bool ProcessCommands = true;

  public static string Name = "GMTool";
  public static string ProgramPath = "";
  public static string Version { get; set; } = "1.0";
  public static string GitSha { get; set; } = string.Empty;
  public static bool EchoCommands = false;
  public static bool Quiet = false;


  public static bool IsOneShot { get { return Interface == ToolInterface.ONESHOT; } }
  public static Action Tick = null;

  /// <summary>
  /// ONESHOT and COMMAND share the value 0, so IsOneShot is also true when COMMAND is set.
  /// </summary>
  public enum ToolInterface { ONESHOT = 0, COMMAND = 0, CLI = 1, SCRIPT = 2, MCP = 3 };
  public static ToolInterface Interface = ToolInterface.ONESHOT;

  // The registry of all commands at the primary level. There might be sub-commands to these, for example "get map"
  public static Dictionary<string, ICommand> PrimaryCommands = [];

  private static GlobalArguments GlobalArgs = new();
  public static Dictionary<string, CommandArg>? GlobalArguments => GlobalArgs?.Args;

  /// <summary>
  /// Prefixes must match exactly and are case-sensitive. "echo" is not consumed.
  /// </summary>
  static readonly (string prefix, Action action)[] Prefixes =
  {
    ("ECHO", () => { EchoCommands = true; }),
    ("ATTACH", CallDebugger),
    ("QUIET", () => { Quiet = true; })
  };

  public static string[] Initialise(Dictionary<string, ICommand> _primaryCommands, GlobalArguments _globalArguments, string[] args)
  {
    PrimaryCommands = _primaryCommands;
    GlobalArgs = _globalArguments;

    ProgramPath = AppDomain.CurrentDomain.BaseDirectory;

    return FlushPrefixes(args);
  }

  /// <summary>
  /// Process our arguments and locate the needed command (if any exists) to execute, then execute it.
  /// </summary>
  /// <param name="_args">Arguments from the command line</param>
  /// <returns>Exit code for the program: 0 means success, 1 means failure, 2 means an internal error.</returns>
  public static async Task<int> Parse(string[] _args)
  {
    try
    {
      var command = GetCommand(_args, PrimaryCommands, false);

      if (command != null)
      {
        // Exit code 0 means success and 1 means the command returned false. Quiet hides only this
        // status line.
        if (await command.Execute() == true)
        {
          if (!Quiet)
          {
            ConsoleWriter.WriteLine(Name + " Successful");
          }

          return 0;
        }
        else
        {
          if (!Quiet)
          {
            ConsoleWriter.WriteLine(Name + " Failed");
          }

          return 1;
        }
      }
      else
      {
        // If the first parameter was help or a help -xyz stuff, then process it. Otherwise, reject.
        HelpCommand.WriteHelp(false);

        // An unknown or rejected command prints general help and returns 1, not 2.
        return 1;
      }
    }
    catch (Exception ex)
    {
      // Internal errors are always printed, even in Quiet mode, and give exit code 2.
      ConsoleWriter.WriteLine("");
      ConsoleWriter.WriteLine(Name + " failed because of an internal program error:");
      ConsoleWriter.WriteLine("");
      ConsoleWriter.WriteLine(ex.Message);
      ConsoleWriter.WriteLine("");
      ConsoleWriter.WriteLine(ex.StackTrace);

      return 2;
    }
  }

  /// <summary>
  /// Process some expected prefixes and flush them out of the params list
  /// </summary>
  /// <param name="args"></param>
  /// <returns></returns>
  private static string[] FlushPrefixes(string[] args)
  {
    // These are cleared first, so a second Initialise call does not keep switches from an earlier
    // one.
    EchoCommands = false;
    Quiet = false;

    // Any number of leading switches is removed, in any order and with repeats. "QUIET ECHO get
    // map" leaves "get map". A switch that appears after the first ordinary word stays as an
    // argument.
    while (args.Length > 0)
    {
      int count = args.Length;

      foreach (var (prefix, action) in Prefixes)
      {
        if (args[0] == prefix)
        {
          action();
          args = args[1..].ToArray();

          break;
        }
      }

      // No switch was removed in this pass, so the remaining words start the command.
      if (args.Length == count)
      {
        break;
      }
    }

    return args;
  }

  private static void CallDebugger()
  {
  }

  public static string? CurrentCommandPath { get; private set; }

  /// <summary>
  /// Locates the longest command path in the input that matches an entry in the specified
  /// command dictionary and returns a representative key along with the matched command.
  /// </summary>
  /// <param name="_params">Command arguments provided by the user.</param>
  /// <param name="_commands">Dictionary of available commands and sub-commands.</param>
  /// <returns>
  /// A key/value pair where the key is the space-separated command path matched from input,
  /// and the value is the corresponding command object; or null if no command matches.
  /// </returns>
  public static KeyValuePair<string, ICommand>? FindCommand(string[]? _params, Dictionary<string, ICommand>? _commands)
  {
    if (_params == null || _params.Length == 0)
    {
      return null;
    }

    // Lookup uses the upper-cased word, so "get" matches a key stored as "GET".
    var arg = _params[0].ToUpper();

    if (_commands?.TryGetValue(arg, out var command) is true)
    {
      // The match is greedy: the deepest sub-command wins. For "get map x=1" the key is "GET MAP".
      // If the next word is not a sub-command, the parent is returned.
      var subCommand = FindCommand(_params.Skip(1).ToArray(), command.Commands);

      if (subCommand is not null)
      {
        return new KeyValuePair<string, ICommand>($"{arg} {subCommand.Value.Key}", subCommand.Value.Value);
      }
      else
      {
        return new KeyValuePair<string, ICommand>(arg, command);
      }
    }

    return null;
  }

  /// <summary>
  /// Locates the command matching the provided parameters and, unless in find-only mode,
  /// binds user-specified arguments (supporting name=value syntax and split forms) to the
  /// command and global arguments. Validates required arguments and reports missing or ignored
  /// inputs. Optionally resolves and sets CurrentCommandPath for diagnostics.
  /// </summary>
  /// <param name="_params">Command path and arguments after global argument processing. The first element is the command path; subsequent
  /// elements are arguments.</param>
  /// <param name="_commands">Dictionary of available commands and subcommands keyed by name.</param>
  /// <param name="_findOnly">If true, returns the matched command without parsing or validating arguments.</param>
  /// <returns>
  /// The matched ICommand if found and (when _findOnly is false) all arguments bind successfully and required
  /// arguments are present; otherwise, null.
  /// </returns>
  /// <remarks>
  /// Expected usage example: GMTool get_brightness -d /path/to/image.tif
  /// </remarks>
  public static ICommand GetCommand(string[]? _params, Dictionary<string, ICommand>? _commands, bool _findOnly = false)
  {
    // Locate a valid command starting at the first word, in order to allow for multi-word commands.
    var command = FindCommand(_params, _commands);

    // This is set on every call and becomes null when nothing matches, so it always reflects the
    // latest lookup.
    CurrentCommandPath = command?.Key;

    var subCommand = command?.Value;

    // If no command was found it will be null here, so return null and deal with the error 
    // elsewhere
    if (subCommand == null)
    {
      return null;
    }

    // If we are just finding the command, return it and don't try to validate arguments, since we may not know what they are yet
    if (_findOnly)
    {
      return subCommand;
    }

    //  Sub-command arguments come after the primary comamnd
    bool paramsAreOK = subCommand.Parse(_params == null ? null : _params.Skip(1).ToArray());

    // Manual binding runs only when the command's own Parse rejects the arguments. When Parse
    // accepts them, they are used as they are.
    if (paramsAreOK == false)
    {
      // Reset parameters just in case there are duplicates in the CLI that lead to storing cumulative values

      if (subCommand.Args != null)
      {
        foreach (var _param in subCommand.Args)
        {
          _param.Value.Reset();
        }
      }

      if (GlobalArguments != null)
      {
        // Global arguments can occur in any order, so we don't want a previous run to leave a non-default value.
        foreach (var _param in GlobalArguments)
        {
          _param.Value.Reset();
        }
      }

      bool processingError = false;

      // Index 0 is the first command word and is skipped.
      for (var i = 1; i < _params?.Length; i++)
      {
        var arg = _params[i];

        // If the arg ends in '=' AND there's another arg, then concatanate them. The Tokenizer takes care of this normally, but other types of consoles may not, in particular the MCP
        if (arg.EndsWith('=') && i + 1 < _params?.Length)
        {
          arg += _params[i + 1];
        }

        var split = arg.Split('=');

        // A token that does not split into exactly one name and one value is tried only as a flag,
        // and this includes a value containing its own '='. Unknown words are skipped without an
        // error.
        if (2 != split.Length)
        {
          // Check to see if the value is a flag
          string argName = arg.ToUpper();

          if (subCommand.Args?.TryGetValue(argName, out var value) == true && value is FlagCommandArg)
          {
            value.Value = "TRUE";
          }

          continue;
        }
        else
        {
          var argName = split[0].ToUpper();
          var argValue = split[1];

          // Command arguments are checked before global ones, so a command argument hides a global
          // argument with the same name.
          if (subCommand.Args?.TryGetValue(argName, out var command_arg) == true)
          {
            if (command_arg is FlagCommandArg)
            {
              ConsoleWriter.WriteLine($"Argument '{argName}' is a flag and cannot be assigned a value with '='.");
              
              processingError = true;
              continue;
            }

            command_arg.Value = argValue;
            continue;
          }
          else if (GlobalArguments?.TryGetValue(argName, out var globalArgValue) == true)
          {
            globalArgValue.Value = argValue;

            continue;
          }
          else
          {
            // An unknown name only gives a warning and does not fail the command.
            ConsoleWriter.WriteLine($"Ignoring Argument: {argName}");

            continue;
          }
        }
      }

      // Only a flag given a value counts as a binding error. Missing required arguments are
      // checked next.
      paramsAreOK = !processingError;

      // Now see if there are any missing values that are required
      if (subCommand.Args != null)
      {
        foreach (var argument in subCommand.Args)
        {
          // A whitespace-only value counts as missing. Help is printed once for each missing
          // argument.
          if (string.IsNullOrWhiteSpace(argument.Value.Value) && !argument.Value.IsOptional)
          {
            paramsAreOK = false;
            ConsoleWriter.WriteLine($"Missing Argument: {argument.Key}");
            HelpCommand.WriteCommandHelp(command?.Key, command?.Value);
          }
        }
      }
    }
    else
    {
      paramsAreOK = subCommand != null;
    }

    if (paramsAreOK)
    {
      return subCommand;
    }
    else
    {
      return null;
    }
  }

  public static string GetFullNameAndVersion()
  {
    var sb = new StringBuilder();

    sb.Append(Name);

    if (!string.IsNullOrEmpty(Version))
    {
      sb.Append('@');
      sb.Append(Version);
    }

    if (!string.IsNullOrEmpty(GitSha))
    {
      sb.Append('+');
      sb.Append(GitSha);
    }

    return sb.ToString();
  }
}
