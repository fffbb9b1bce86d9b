/*
 * Runs a text file of commands and splits command lines into tokens. Execute reads the PATH
 * argument, echoes each line, skips comment lines, resolves each line through GetCommand and runs
 * it. It stops at the first unknown or failing command, at EXIT, or once ProcessCommands is
 * cleared. ConvertLineToParams is also used by the interactive prompt; it splits on spaces and
 * tabs and rejoins quoted runs into one token.
 */
using System.Diagnostics;

namespace TalreDor.Commands;

public class ScriptCommand : ICommand
{
    private static readonly Dictionary<String, CommandArg> mArgs = new Dictionary<String, CommandArg>(StringComparer.OrdinalIgnoreCase)
    {
        { "PATH", CommandArg.Mandatory("Path to Script") }
    };

    public virtual String Description
    {
        get { return "Process a scripted list of commands"; }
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
        get { return mArgs; }
    }

    public virtual bool Execute()
    {
        TalreDor.IsOneShot = false;
        // Filled by GetCommand from a PATH=... token before Execute runs.
        String scriptPath = mArgs["PATH"].Value;
        if (String.IsNullOrWhiteSpace(scriptPath))
            return false;

        if (!File.Exists(scriptPath))
        {
            Console.WriteLine("File does not exist: " + scriptPath);
            return false;
        }

        // Both CR and LF separate lines; a CRLF pair leaves an empty piece that RemoveEmptyEntries
        // drops, so blank lines never reach the loop.
        String[] lines = File.ReadAllText(scriptPath).Split(["\r", "\n", "\r\n"], StringSplitOptions.RemoveEmptyEntries);
        bool success = true;
        foreach (String line in lines)
        {
            Console.WriteLine("$> " + line);
            // Only a '#' in the very first column marks a comment; "  # x" is treated as a
            // command.
            if (!line.StartsWith('#') && !String.IsNullOrWhiteSpace(line))
            {
                ICommand? cmd = TalreDor.GetCommand(ScriptCommand.ConvertLineToParams(line), TalreDor.PrimaryCommands);
                // A CLI line is resolved but not run, so a script never opens an interactive
                // prompt.
                if (typeof(CLICommand) == cmd?.GetType())
                {
                    continue;
                }
                else if (typeof(ExitCommand) == cmd?.GetType())
                {
                    // EXIT ends the script without executing it, so ProcessCommands stays set and
                    // the result reflects only earlier lines.
                    break;
                }
                else if (null == cmd)
                {
                    // GetCommand also returns null when a mandatory argument is missing, which is
                    // reported under this same message.
                    Console.WriteLine("Unknown Command: " + line);
                    success = false;
                    break;
                }
                else if (false == cmd?.Execute())
                {
                    success = false;
                    break;
                }

                // A command that cleared ProcessCommands ends the script after it has run.
                if (!TalreDor.ProcessCommands)
                {
                    break;
                }
            }
        }

        return success;
    }

    public static String[] ConvertLineToParams(String _line)
    {
        // A null line leaves segments null, the loop runs zero times and an empty array comes
        // back.
        String[]? segments = _line?.Split([' ', '\t']);
        List<String> results = new List<String>();

        String currentParam = String.Empty;
        bool finishedParam = false;
        for (int word = 0; word < segments?.Length; ++word)
        {
            // Repeated spaces give empty segments, skipped between tokens; inside a quoted run
            // they are kept, so "a  b" in quotes keeps both spaces.
            if (String.Empty == currentParam && String.Empty == segments[word])
                continue;
            // First and last quote in this segment: equal and not -1 means exactly one quote,
            // which opens or closes a quoted run.
            int startQuoteIndex = segments[word].IndexOf('"');
            int endQuoteIndex = segments[word].LastIndexOf('"');

            // String has no quotes or start/end, and not currently building a param
            if (String.Empty == currentParam
                    && ( (-1 == startQuoteIndex && -1 == endQuoteIndex) || startQuoteIndex != endQuoteIndex ) )
            {
                // Clean up the string (which is an arg) no quotes means as is
                currentParam = segments[word].Trim().Trim('"');
                // name="Bob" trims to name="Bob and then becomes name=Bob; name= followed by a
                // separate "Bob" yields "name=" and "Bob", which GetCommand rejoins.
                currentParam = currentParam.Replace("=\"", "=");
                finishedParam = true;
            }

            // String is quoted, and is not currently building a param
            else if (String.Empty == currentParam && -1 != startQuoteIndex && startQuoteIndex == endQuoteIndex)
            {
                // A segment such as name="My opens a run that later segments extend.
                currentParam = segments[word];
            }

            // Not quoted, but currently building a quoted param
            else if (String.Empty != currentParam && -1 == startQuoteIndex && -1 == endQuoteIndex)
            {
                // Middle words join with one space.
                currentParam = currentParam + " " + segments[word];
            }

            // Quoted, and finishing the param
            else if (String.Empty != currentParam && -1 != startQuoteIndex && startQuoteIndex == endQuoteIndex)
            {
                currentParam = currentParam + " " + segments[word];
                currentParam = currentParam.Trim().Trim('"');
                // name="My Name" arrives as name="My plus Name", joins to name="My Name", trims to
                // name="My Name and ends as name=My Name.
                currentParam = currentParam.Replace("=\"", "=");
                finishedParam = true;
            }

            // We've finished a command or argument, so add it
            if (finishedParam)
            {
                // A quoted run whose closing quote never comes does not reach this point and is
                // left out of the result.
                results.Add(currentParam);
                currentParam = String.Empty;
                finishedParam = false;
            }
        }

        return results.ToArray();
    }
}
