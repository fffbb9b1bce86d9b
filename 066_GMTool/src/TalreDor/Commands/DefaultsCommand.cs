/*
 * Groups two subcommands, GET and SET, that read or change the user default of any other command's
 * argument; running DEFAULTS on its own prints help for both. Each subcommand's Parse walks the
 * tokens after its own name through the primary command tree, keeps the deepest command it finds,
 * and looks up the argument named by the last token. Execute then reports or stores using those
 * instance fields, so Parse must run first, as GetCommand does. Both subcommands have null Args,
 * so GetCommand hands them to Execute even when Parse returns false.
 */
namespace TalreDor.Commands
{
    public class DefaultsCommand : ICommand
    {
        private static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
        {
            { "GET", new DefaultGet() },
            { "SET", new DefaultSet() }
        };

        public string Description => "Set default arguments values";

        public bool Parse(string[]? _params) => false;

        public Dictionary<string, ICommand> Commands => mCommands;

        public Dictionary<string, CommandArg>? Args => null;

        public bool Execute()
        {
            HelpCommand.WriteCommandHelp("DEFAULTS", this);
            return true;
        }
    }

    class DefaultGet : ICommand, IAdditionalCommandDescription
    {
        private KeyValuePair<string, ICommand>? mCommand;
        private KeyValuePair<string, CommandArg>? mArgument;

        public string Description => "Show default argument value";

        public string[] DescriptionAfterArgs => ["Use like: DEFAULTS GET <Command> <SubCommand> <Argument>"];

        public bool Parse(string[]? _params)
        {
            mArgument = null;
            // GetCommand passes tokens that still start with "GET", so one more is skipped; for
            // [GET, X, Y], the path [X, Y] resolves X and then tries Y among X's subcommands.
            mCommand = TalreDor.FindCommand(_params?.Skip(1).ToArray(), TalreDor.PrimaryCommands);

            // Parse last argument
            string? param = _params?.LastOrDefault();
            if (param != null)
            {
                // A command with no Args, or with no argument by that name, leaves mArgument null,
                // and Execute reports the miss.
                if (mCommand?.Value.Args?.TryGetValue(param, out CommandArg? argument) ?? false)
                {
                    mArgument = new KeyValuePair<string, CommandArg>(param, argument);
                }
            }

            // True whenever the command path resolved, even without a matching argument.
            return mCommand != null;
        }

        public Dictionary<string, ICommand>? Commands => null;

        public Dictionary<string, CommandArg>? Args => null;

        public bool Execute()
        {
            if (mCommand != null && mArgument != null)
            {
                // Shows the user default when one is set, otherwise the built-in default.
                Console.WriteLine("Default for " + mCommand?.Key + "." + mArgument?.Key + ": " +(mArgument?.Value.UserDefault ?? mArgument?.Value.Default));
                return true;
            }
            
            // mArgument is only set once mCommand was found, so a failed command lookup also lands
            // here.
            if (mArgument == null)
            {
                Console.WriteLine("Could not find argument on : " + mCommand?.Key);
            }
            else
            {
                Console.WriteLine("Could not find Command or Argument");
            }

            return false;
        }
    }

    class DefaultSet : ICommand, IAdditionalCommandDescription
    {
        private KeyValuePair<string, ICommand>? mCommand;
        private KeyValuePair<string, CommandArg>? mArgument;
        private string? mValue;

        public string Description => "Set default argument value";

        public string[] DescriptionAfterArgs => ["Use like: DEFAULTS SET <Command> <SubCommand> <Argument>=<Value>"];

        public bool Parse(string[]? _params)
        {
            mArgument = null;
            // Same path resolution as GET; for [SET, X, NAME=v], X is resolved from [X, NAME=v].
            mCommand = TalreDor.FindCommand(_params?.Skip(1).ToArray(), TalreDor.PrimaryCommands);

            // Parse last argument
            string[]? argSplit = _params?.LastOrDefault()?.Split('=');
            // The last token must split into exactly two parts, so "NAME" or "NAME=a=b" fails here
            // and leaves mArgument null.
            if (argSplit == null || 2 != argSplit.Length)
            {
                return false;
            }

            // Uppercased for the lookup; the value keeps its case.
            string param = argSplit[0].ToUpper();
            mValue = argSplit[1];

            if (mCommand?.Value.Args?.TryGetValue(param, out CommandArg? argument) ?? false)
            {
                mArgument = new KeyValuePair<string, CommandArg>(param, argument);
            }

            return mCommand != null;
        }

        public Dictionary<string, ICommand>? Commands => null;

        public Dictionary<string, CommandArg>? Args => null;

        public bool Execute()
        {
            if (mCommand != null && mArgument != null)
            {
                Console.WriteLine("Setting Default for " + mCommand?.Key + "." + mArgument?.Key + ": " + mValue);
                CommandArg? argument = mArgument?.Value;
                if (argument != null)
                {
                    // Storing it as the user default makes later resets in GetCommand restore this
                    // value, and Reset applies it to Value straight away.
                    argument.UserDefault = mValue;
                    argument.Reset();
                }
                return true;
            }
            
            if (mArgument == null)
            {
                Console.WriteLine("Could not find argument on : " + mCommand?.Key);
            }
            else
            {
                Console.WriteLine("Could not find Command or Argument");
            }

            return false;
        }
    }
}
