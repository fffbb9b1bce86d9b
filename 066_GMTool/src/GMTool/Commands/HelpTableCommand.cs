/*
 * Prints every reachable command as an ASCII-art table, showing either arguments or descriptions
 * according to the SHOW argument. GenerateDataset walks the command tree and hands each runnable
 * command to a row getter. A sorter orders the rows before they are added to the table builder. A
 * shared Notes object records whether any optional argument was marked, so the footnote line is
 * printed only when it is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using GMTool;
using GMTool.Library;

namespace GMTool.Commands
{

public class HelpTableCommand : LeafCommand
{
  public override string Description => "Display all commands as a summary table";


  private static readonly Dictionary<string, CommandArg> mArgs = new(System.StringComparer.OrdinalIgnoreCase)
  {
    { "SHOW", CommandArg.Optional("Show ARGS or DESCRIPTIONS", "ARGS") }
  };
  public override Dictionary<string, CommandArg> Args => mArgs;

  public override Task<bool> Execute()
  {
    // Compared case-insensitively; any value other than ARGS or DESCRIPTIONS returns false without
    // drawing anything.
    string show = mArgs["SHOW"].Value;
    if (string.Compare(show, "ARGS", System.StringComparison.OrdinalIgnoreCase) == 0)
      ShowCommandsAndArgsTable();
    else if (string.Compare(show, "DESCRIPTIONS", System.StringComparison.OrdinalIgnoreCase) == 0)
      ShowCommandsAndDescriptionsTable();
    else
    {
      ConsoleWriter.WriteLine("SHOW argument must be either ARGS or DESCRIPTIONS");
      return Task.FromResult(false);
    }

    return Task.FromResult(true);
  }

  public static void ShowCommandsAndArgsTable()
  {
    // Rows are ordered by the Sub-area column and then by path within each area.
    ShowTable(new string[] { "Command", "Sub-area", "Args" }, GetRowForTableType1, rows => rows.OrderBy(r => r[1]).ThenBy(r => r[0]));
  }
  public static void ShowCommandsAndDescriptionsTable()
  {
    // This table has no sub-area column, so the ordering recomputes SubArea from the path.
    ShowTable(new string[] { "Command", "Description" }, GetRowForTableType2, rows => rows.OrderBy(r => SubArea(r[0])).ThenBy(r => r[0]));
  }

  /// <summary>
  /// Filled in while rows are built and read after the table is drawn; only the args table sets it,
  /// because only that table calls ArgsString.
  /// </summary>
  private class Notes
  {
    public bool HasOptionality;
  }

  private delegate string[] RowGetter(string fullPath, ICommand command, Notes notes);
  private static string[] GetRowForTableType1(string fullPath, ICommand command, Notes notes)
  {
    return [fullPath, SubArea(fullPath), ArgsString(command.Args, notes)];
  }
  private static string[] GetRowForTableType2(string fullPath, ICommand command, Notes notes)
  {
    return [fullPath, command.Description];
  }
  private delegate IEnumerable<string[]> TableSorter(List<string[]> rows);
  private static void ShowTable(string[] columnTitles, RowGetter rowGetter, TableSorter tableSorter)
  {
    // Supplies one always-true visibility function per column title, so no column is hidden.
    var showFunctions = Enumerable.Repeat<Func<RelationalDataAsciiArtTable.DataTable, bool>>(AlwaysShowColumn, columnTitles.Length).ToArray();

    Notes notes = new();
    RelationalDataAsciiArtTable.Show(columnTitles,
      builder => GenerateDataset(rowGetter, tableSorter, notes, builder),
      row => true,
      showFunctions,
      AsciiArtTableFormatter.UnicodeGridStyle,
      AsciiArtTableFormatter.UnicodeHorizontalGridStyle,
      ConsoleWriter.WriteLine);

    if (notes.HasOptionality)
      ConsoleWriter.WriteLine("   † Optional argument");

  }

  /// <summary>
  /// Collects all rows first so the sorter can order them before anything reaches the builder.
  /// </summary>
  private static void GenerateDataset(RowGetter rowGetter, TableSorter tableSorter, Notes notes, RelationalDataAsciiArtTable.TableBuilder builder)
  {
    List<string[]> rows = [];

    void recurse(string pathSoFar, Dictionary<string, ICommand> commands)
    {
      foreach ((string name, ICommand command) in commands)
      {
        // Keys containing a space are skipped entirely, together with their children.
        if (!name.Contains(' '))
        {

          bool shouldShow;
          switch (GMTool.Interface)
          {
            case GMTool.ToolInterface.ONESHOT: shouldShow = !(command is ICommandNotForOneShot); break;
            case GMTool.ToolInterface.MCP: shouldShow = !(command is ICommandNotForMCP); break;
            case GMTool.ToolInterface.SCRIPT: shouldShow = !(command is ICommandNotForScript); break;
            case GMTool.ToolInterface.CLI: shouldShow = !(command is ICommandNotForCLI); break;
            default: shouldShow = true; break;

          }
          // Unlike DescribeCommand, a hidden command's subcommands are not visited here.
          if (shouldShow)
          {
            string fullPath = string.IsNullOrEmpty(pathSoFar) ? name : pathSoFar + " " + name;
            // Group commands, and commands with subcommands but no arguments, get no row of their
            // own but are still descended into.
            bool isIntermediate = command is IGroupCommand || (command.Commands != null && command.Args == null);
            if (!isIntermediate)
              rows.Add(rowGetter(fullPath, command, notes));

            if (command.Commands != null)
              recurse(fullPath, command.Commands);
          }
        }
      }
    }

    recurse("", GMTool.PrimaryCommands);

    foreach (var row in tableSorter(rows))
      builder.Add(row);
  }

  private static bool AlwaysShowColumn(RelationalDataAsciiArtTable.DataTable _) => true;

  /// <summary>
  /// For example, "run" gives "-", "build run" gives "Build", and "asset sprite add" gives "Sprite
  /// Add", which drops the first word.
  /// </summary>
  private static string SubArea(string fullPath)
  {
    string[] parts = fullPath.Split(' ');
    if (parts.Length <= 1) return "-";
    if (parts.Length == 2) return TitleCase(parts[0]);
    return string.Join(" ", parts[1..].Select(s => TitleCase(s)));
  }

  /// <summary>
  /// Returns an args string like:
  ///   destination / path† / flag1 | flag2
  /// - Required args come first (joined by " / ")
  /// - Optional args are marked with † and joined by " / "
  /// - Flags follow (joined by " | ")
  /// </summary>
  private static string ArgsString(
   Dictionary<string, CommandArg> args,
   Notes notes) // Pass a Notes object to track if we see optional args
  {
    if (args == null) return "";

    var required = new List<string>();
    var flags = new List<string>();

    // Non-flag arguments keep dictionary order, with optional ones tagged †. E.g. name (required),
    // path (optional), force (flag) gives "name / path† / force".
    foreach ((string name, CommandArg arg) in args)
    {
      switch (arg)
      {
        case FlagCommandArg:
          flags.Add(name);
          break;

        default:
          if (arg.IsOptional)
          {
            required.Add(name + "†");
            notes.HasOptionality = true;
          }
          else
          {
            required.Add(name);
          }
          break;
      }

    }

    var sections = new List<string>();
    if (required.Count > 0) sections.Add(JoinArgs(required, '/'));
    if (flags.Count > 0) sections.Add(JoinArgs(flags, '|'));

    // Now wrap on seperators, not to much, not too little.
    return WrapAtSeparators(string.Join(" / ", sections));
  }

  private static string JoinArgs(List<string> items, char sep)
      => string.Join($" {sep} ", items);

  /// <summary>
  /// Counts characters since the last break and, once at least 40 have passed, breaks after the
  /// space that follows a '/' or '|'. The count then restarts, so each line runs just past 40
  /// characters to the next separator. A trailing space at the end of the string never triggers a
  /// break.
  /// </summary>
  private static string WrapAtSeparators(string s, int wrapAt = 40)
  {
    var sb = new StringBuilder();
    int count = 0;

    for (int i = 0; i < s.Length; i++)
    {
      sb.Append(s[i]);
      count++;
      // Only wrap at " / " or " | " and only if past wrapAt
      if (i + 1 < s.Length && s[i] == ' ' && count >= wrapAt)
      {
        if (i > 0 && (s[i - 1] == '/' || s[i - 1] == '|'))
        {
          sb.Append('\n');
          count = 0;
        }
      }
    }
    return sb.ToString();
  }

  private static string TitleCase(string word)
  {
    // E.g. "sPRITE" becomes "Sprite"; null or empty input is returned unchanged.
    if (!string.IsNullOrEmpty(word))
      return char.ToUpper(word[0]) + word[1..].ToLower();
    return word;
  }
}

}
