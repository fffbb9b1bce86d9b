/*
 * Runs a text file of commands line by line through GMTool.GetCommand, echoing each line. It stops
 * at the first unknown or failing command, at an exit command, or when GMTool.ProcessCommands
 * becomes false. ConvertLineToParams splits a line into parameters, joining words inside double
 * quotes and removing the quotes; MCPCommand uses it too when parsing its command strings.
 */
using GMTool.CommandLine;
using GMTool.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    public class ScriptCommand : LeafCommand, ICommandNotForCLI, ICommandNotForScript, ICommandNotForMCP
    {
        public override string Description {
            get
            {
                return "Process a scripted list of commands";
            }
        }

        public override Dictionary<string, CommandArg> Args {
            get
            {
                return mArgs;
            }
        }

        public override async Task<bool> Execute()
        {
            // The interface mode is set to SCRIPT first, even when the path later turns out to be
            // missing and false is returned.
            GMTool.Interface = GMTool.ToolInterface.SCRIPT;
            string path = mArgs[ARG_PATH].Value;
            // A blank path fails without any message, while a missing file prints one.
            if(String.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            if (!File.Exists(path))
            {
                ConsoleWriter.WriteLine("File does not exist: " + path);
                return false;
            }

            // Blank lines are dropped. A "\r\n" pair leaves an empty entry that RemoveEmptyEntries
            // removes. Lines holding only spaces are kept here and skipped below.
            string[] lines = File.ReadAllText(path).Split(new string[] { "\r", "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            bool success = true;
            foreach (string line in lines)
            {
                // Every line, comments included, is echoed before it is checked.
                ConsoleWriter.WriteLine("$> " + line);
                if(line.StartsWith('#') || string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                ICommand? command = GMTool.GetCommand(ConvertLineToParams(line), GMTool.PrimaryCommands, false);
                // Commands marked not for scripts are skipped silently, and the script carries on.
                if(command is ICommandNotForScript)
                {
                    continue;
                }
                // An exit command ends the script and leaves success true.
                if (command is ExitCommand)
                {
                    break;
                }
                else if (command == null)
                {
                    ConsoleWriter.WriteLine("Unknown Command: " + line);
                    success = false;
                    break;
                }
                else if (!(await command.Execute()))
                {
                    success = false;
                    break;
                }
                // A command can clear ProcessCommands to end the script after it runs; the script
                // still counts as successful.
                if(!GMTool.ProcessCommands)
                {
                    break;
                }

            }

            return success;
        }

        /// <summary>
        /// Splits on spaces and tabs, then rejoins the words between quotes. For example, set
        /// name="a b" x yields [set, name=a b, x]: the word name="a opens a run, and b" closes it,
        /// giving name="a b", which trimming and the =" replacement reduce to name=a b.
        /// </summary>
        public static string[] ConvertLineToParams(string? _line)
        {
            string[]? words = _line?.Split(new char[] { ' ', '\t' });
            List<string> ret = new List<string>();
            string working = string.Empty;
            bool found = false;
            for (int i = 0; i < words?.Length; i++)
            {
                int begin = words[i].IndexOf('"');
                int end = words[i].LastIndexOf('"');

                // Empty words from repeated or leading separators are dropped outside quotes.
                if (string.Empty == working && string.Empty == words[i])
                {
                    continue;
                }

                // A word with no quotes, or with a quote pair inside it such as key="v", is a
                // whole parameter on its own, and key="v" becomes key=v.
                if (string.Empty == working && (-1 == begin && -1 == end || begin != end))
                {
                    working = words[i].Trim().Trim('"');
                    working = working.Replace("=\"", "=");
                    found = true;
                }
                else if (string.Empty == working && -1 != begin && begin == end)
                {
                    working = words[i];
                }
                else if (string.Empty != working && -1 == begin && -1 == end)
                {
                    working += " " + words[i];
                }
                else if (string.Empty != working && -1 != begin && begin == end)
                {
                    working += " " + words[i];
                    working = working.Trim().Trim('"');
                    working = working.Replace("=\"", "=");
                    found = true;
                }

                if (found)
                {
                    ret.Add(working);
                    working = string.Empty;
                    found = false;
                }
            }

            // A run still open when the line ends is never added to the result.
            return ret.ToArray();
        }

        /// <summary>
        /// PATH is mandatory, and it is matched case-insensitively.
        /// </summary>
        private static readonly string ARG_PATH = "PATH";
        private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase) {
            { ARG_PATH, CommandArg.Mandatory("Path to Script") },
        };
    }
}
