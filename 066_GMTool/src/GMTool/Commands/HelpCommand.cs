/*
 * Prints usage text for commands, either one command resolved from the parameters or every primary
 * command. Parse stores its match in the static mCommandForHelp, and Execute falls back to the
 * COMMAND argument when nothing matched. DescribeCommand writes one command's text and then
 * recurses through its subcommands. Because WriteCommandHelp also records the command it
 * describes, a later WriteHelp call without force prints nothing once any command help has been
 * written.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using GMTool;
using GMTool.Library;

namespace GMTool.Commands
{
public class HelpCommand : ICommand, IAdditionalCommandDescription
{
  public string Description => "Display help";

  public string[] DescriptionAfterArgs => ["Alternatively, you can use the syntax like 'HELP COMMAND SUBCOMMAND' to get subcommand help."];

  /// <summary>
  /// Resolves the parameters against the primary commands, so "HELP BUILD RUN" can target a
  /// subcommand directly; the match is kept for Execute and also for WriteHelp's early return.
  /// </summary>
  public bool Parse(string[] _params)
  {
    mCommandForHelp = GMTool.FindCommand(_params, GMTool.PrimaryCommands);
    return mCommandForHelp.HasValue;
  }


  /// <summary>
  /// Null tells DescribeCommand and the table generator that HELP has no subcommands to list.
  /// </summary>
  public Dictionary<string, ICommand> Commands => null;
  public Dictionary<string, CommandArg> Args => mArgs;

  /// <summary>
  /// Tries three things in order: a command already found by Parse, then the COMMAND argument equal
  /// to "ALL" (its default), then the argument split on spaces and parsed again. Only when all
  /// three fail does it report "not found" and return false.
  /// </summary>
  public Task<bool> Execute()
  {
    if (mCommandForHelp != null)
    {
      WriteCommandHelp(mCommandForHelp.Value.Key, mCommandForHelp.Value.Value);
      return Task.FromResult(true);
    }

    // Upper-casing makes "all" match; e.g. COMMAND="build run" becomes "BUILD RUN" and then
    // ["BUILD", "RUN"] for the second Parse.
    string commandUpperCase = mArgs[ARG_COMMAND].Value.ToUpper();

    if (commandUpperCase == "ALL")
    {
      WriteHelp();
      return Task.FromResult(true);
    }

    Parse(commandUpperCase.Split(' '));
    if (mCommandForHelp != null)
    {
      WriteCommandHelp(mCommandForHelp.Value.Key, mCommandForHelp.Value.Value);
      return Task.FromResult(true);
    }

    ConsoleWriter.WriteLine(commandUpperCase + " not found");

    return Task.FromResult(false);
  }

  /// <summary>
  /// Static, so it is shared by every instance and stays set after the first help output.
  /// </summary>
  private static KeyValuePair<string, ICommand>? mCommandForHelp = null;

  public static void WriteGroupCommandHelp(IGroupCommand _command) => WriteCommandHelp(GMTool.CurrentCommandPath, _command as ICommand);


  public static void WriteCommandHelp(string _commandName, ICommand _command) { mCommandForHelp = new KeyValuePair<string, ICommand>(_commandName, _command); DescribeCommand(_commandName, _command, 0); }

  /// <summary>
  /// Force bypasses the early return taken when a specific command's help was already written.
  /// </summary>
  public static void WriteHelp(bool _force = false)
  {
    if (mCommandForHelp != null && !_force)
      return;

    ConsoleWriter.WriteLine("Available Commands:");

    foreach (var pair in GMTool.PrimaryCommands)
      WriteCommandHelp(pair.Key, pair.Value);

    ConsoleWriter.WriteLine("Arguments must be defined unless optional, but can be in any order, and do not need to be specified upper case.");
    ConsoleWriter.WriteLine("Flag arguments are bare words with no value.");
    ConsoleWriter.WriteLine("For Example:");
    ConsoleWriter.WriteLine("\t" + GMTool.Name + " <Command> <SubCommand> <SubCommand> name=MyName DeStInAtIoN=\"/path/to/destination/file\"");
    ConsoleWriter.WriteLine("\t" + GMTool.Name + " <Command> <SubCommand> <SubCommand> FLAG1 FLAG2");
  }

  private static readonly string ARG_COMMAND = "COMMAND";
  /// <summary>
  /// Case-insensitive keys let users type command=... in any case.
  /// </summary>
  private static readonly Dictionary<string, CommandArg> mArgs = new(System.StringComparer.OrdinalIgnoreCase)
  {
    { ARG_COMMAND, CommandArg.Optional("Command name of interest", "ALL") }
  };

  /// <summary>
  /// Depth 0 puts a blank line and a header before the command; depth 1 prints the description,
  /// then the name indented by one tab. A header is underlined only when there are arguments or
  /// subcommands.
  /// </summary>
  internal static void DescribeCommand(string _name, ICommand _command, int _depth)
  {
    // The visibility check only hides this command's own text; its subcommands are still visited
    // below.
    if (_command == null) return;

    string nameSpace = new('\t', _depth);

    bool hasArgs = _command.Args != null;
    bool hasSubCommands = _command.Commands != null;

    bool shouldShow;
    switch (GMTool.Interface)
    {
      case GMTool.ToolInterface.ONESHOT: shouldShow = !(_command is ICommandNotForOneShot); break;
      case GMTool.ToolInterface.MCP: shouldShow = !(_command is ICommandNotForMCP); break;
      case GMTool.ToolInterface.SCRIPT: shouldShow = !(_command is ICommandNotForScript); break;
      case GMTool.ToolInterface.CLI: shouldShow = !(_command is ICommandNotForCLI); break;
      default: shouldShow = true; break;

    }
    if (shouldShow)
    {
      if (_depth == 0)
      {
        ConsoleWriter.WriteLine();
        if (hasArgs || hasSubCommands)
        {
          ConsoleWriter.WriteUnderlined(nameSpace + _name + " - " + _command.Description);
          // A command with arguments but no subcommands also gets its bare name under the header.
          if (!hasSubCommands) ConsoleWriter.WriteLine(nameSpace + _name);
        }
        else
        {
          ConsoleWriter.WriteLine(nameSpace + _name + " - " + _command.Description);
        }
      }
      else
      {
        ConsoleWriter.WriteLine(_command.Description);
        ConsoleWriter.WriteLine(nameSpace + _name);
      }

      if (hasArgs && _command.Args != null)
        foreach (var pair in _command.Args)
        {
          string args = nameSpace + "\t" + pair.Key;

          switch (pair.Value)
          {
            case FlagCommandArg: ConsoleWriter.WriteLine(args + "   (flag: " + pair.Value.Description + ")"); break;

            default:
              if (pair.Value.IsOptional)
              {
                // A user-set default takes precedence over the built-in one; a blank result shows
                // just "(Optional)".
                string defaultValue = pair.Value.UserDefault ?? pair.Value.Default;
                string optional = string.IsNullOrWhiteSpace(defaultValue)
                                   ? " (Optional) "
                                   : " (Optional, default = " + defaultValue + ") ";
                ConsoleWriter.WriteLine(args + " = <" + pair.Value.Description + ">" + optional);
              }
              else
              {
                ConsoleWriter.WriteLine(args + " = <" + pair.Value.Description + ">");
              }
              break;
          }
        }

      if (_command is IAdditionalCommandDescription more)
      {
        var afterArgs = more.DescriptionAfterArgs;
        if (afterArgs.Length > 0)
        {
          ConsoleWriter.WriteLine();
          foreach (var item in afterArgs)
            ConsoleWriter.WriteLine(nameSpace + "\t" + item);
        }

      }
      ConsoleWriter.WriteLine("");
    }

    // Recursion always passes depth 1, so every nested level gets a single tab, and names build up
    // as "PARENT CHILD".
    if ((hasSubCommands) && _command.Commands != null)
      foreach (var pair in _command.Commands)
        DescribeCommand(_name + " " + pair.Key, pair.Value, 1);
  }
}

}
