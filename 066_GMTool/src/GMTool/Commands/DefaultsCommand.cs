using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GMTool.Library;

namespace GMTool.Commands
{
    /// <summary>
    /// This class privides a front-end to the classes which instruct the command line interpreter how to operate
    /// using default values.
    /// </summary>
    public class DefaultsCommand : ICommand, ICommandNotForMCP
    {
        public string Description => "Set or get default argument values";
        
        // No args (subcommands only to call)
        public bool Parse(string[] _params) => false;

        // No Args of its own
        public Dictionary<string, ICommand> Commands => mCommands;
        public Dictionary<string, CommandArg> Args => null;

        // This command only shows its help
        public Task<bool> Execute()
        {
            // Prints help and, unlike CommandGroup, reports success.
            HelpCommand.WriteCommandHelp("DEFAULTS", this);
            return Task.FromResult(true);
        }
        
        /// <summary>
        /// Static, so GET and SET are shared across all instances. Lookup ignores case.
        /// </summary>
        private static readonly Dictionary<string, ICommand> mCommands =
            new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
            {
                { "GET", new DefaultGet() },
                { "SET", new DefaultSet() }
            };
    }

    /// <summary>
    /// This class handles getting the overridden default entered by the user (or the text default specified
    /// in the command class in the code if the user hasn't overridden it).
    /// </summary>
    internal class DefaultGet : ICommand, IAdditionalCommandDescription
    {
        /// <summary>
        /// Parse stores the matches here for Execute to use.
        /// </summary>
        private KeyValuePair<string, ICommand>? mCommand = null;
        private KeyValuePair<string, CommandArg>? mArgument = null;

        public string Description => "Show default argument value";
        public string[] DescriptionAfterArgs => new[]
        {
            "Use like: DEFAULTS GET <Command> <SubCommand> <Argument>"
        };

        /// <summary>
        /// Parse the users request to find the command and the argument to be gotten
        /// </summary>
        /// <param name="_params">Params passed by the user command line</param>
        /// <returns>True if the user request was completely matched</returns>
        public bool Parse(string[] _params)
        {
            mArgument = null;
            // The first token is skipped before the command path is matched.
            mCommand = GMTool.FindCommand(_params?.Skip(1).ToArray(),
                GMTool.PrimaryCommands);

            // The last token is taken as the argument name and looked up on the matched command.
            var argument = _params?.LastOrDefault();
            if (argument != null)
            {
                if (mCommand?.Value.Args?.TryGetValue(argument, out var commandArg) == true)
                    mArgument = new KeyValuePair<string, CommandArg>(argument, commandArg);
            }

            // Success depends only on finding the command. A missing argument is reported by
            // Execute.
            return mCommand.HasValue;
        }

        // This command has no args or commands of its own
        public Dictionary<string, ICommand> Commands => null;
        public Dictionary<string, CommandArg> Args => null;

        public Task<bool> Execute()
        {
            if (mCommand.HasValue && mArgument.HasValue)
            {
                // Shows the user override when set, otherwise the coded default.
                ConsoleWriter.WriteLine("Default for " + mCommand?.Key + "." + mArgument?.Key + ": " 
                                                       + (mArgument?.Value.UserDefault ??
                                                          mArgument?.Value.Default));
                return Task.FromResult(true);
            }

            if (!mArgument.HasValue)
                ConsoleWriter.WriteLine("Could not find argument on : " + mCommand?.Key);
            else
                ConsoleWriter.WriteLine("Could not find Command or Argument");
            
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Class which handles the DEFAULT SET command - using params like <Command> <SubCommand> <Arg>=<value>
    /// </summary>
    internal class DefaultSet : ICommand, IAdditionalCommandDescription
    {
        private KeyValuePair<string, ICommand>? mCommand = null;
        private KeyValuePair<string, CommandArg>? mArgument = null;
        private string mValue;
        
        public string Description => "Set default argument value";
        
        public string[] DescriptionAfterArgs => new[]
        {
            "Use like: DEFAULTS SET <Command> <SubCommand> <Argument>=<Value>"
        };

        /// <summary>
        /// Parse the users request to find the command and the argument to be gotten
        /// </summary>
        /// <param name="_params">Params passed by the user command line</param>
        /// <returns>True if the user request was completely matched</returns>
        public bool Parse(string[] _params)
        {
            mArgument = null;
            mCommand = GMTool.FindCommand(_params?.Skip(1).ToArray(),
                GMTool.PrimaryCommands);

            _params?
                .SkipWhile(x => !x.Equals(mCommand?.Key, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            
            // The last token must contain exactly one '='. "VERBOSITY=2" splits into "VERBOSITY"
            // and "2"; "A=B=C" fails to parse, so a value containing '=' cannot be set.
            var split = _params?.LastOrDefault()?.Split('=');
            if (split == null || 2 != split.Length)
                return false;

            // The name is upper-cased before lookup; the value is kept as typed.
            var argument = split[0].ToUpper();
            mValue = split[1];
            
            if (mCommand?.Value.Args?.TryGetValue(argument, out var commandArg) == true)
                mArgument = new KeyValuePair<string, CommandArg>(argument, commandArg);

            return mCommand.HasValue;
        }

        public Dictionary<string, ICommand> Commands => null;
        public Dictionary<string, CommandArg> Args => null;

        public Task<bool> Execute()
        {
            if (mCommand.HasValue && mArgument.HasValue)
            {
                ConsoleWriter.WriteLine("Setting Default for " + mCommand?.Key + "." + mArgument?.Key +
                                        ": " + mValue);
                
                var cmdArg = mArgument?.Value;
                if (cmdArg != null)
                {
                    // Reset applies the new default to Value immediately, not only after the next
                    // reset.
                    cmdArg.UserDefault = mValue;
                    cmdArg.Reset();
                }
                    
                return Task.FromResult(true);
            }

            if (!mArgument.HasValue)
                ConsoleWriter.WriteLine("Could not find argument on : " + mCommand?.Key);
            else
                ConsoleWriter.WriteLine("Could not find Command or Argument");
            
            return Task.FromResult(false);
        }
    }
}
