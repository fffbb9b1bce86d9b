using System.Collections.Generic;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    /// <summary>
    /// This additional class is used to provide a method whereby users can specify arguments at any
    /// level of the command line e.g.
    /// GMTOOL compile project.gmx --verbosity=2 - would apply (incompliantly) to any verbose level request internally
    /// GMTOOL --verbosity=2 compile project.gmx - would contain the verbosity argument as part of a command
    /// </summary>
    public class GlobalArguments : ICommand
    {
        public string Description => "Arguments available on all commands";
        /// <summary>
        /// Virtual, so subclasses can supply the shared arguments. It starts empty.
        /// </summary>
        public virtual Dictionary<string, CommandArg> Args { get; } = new Dictionary<string, CommandArg>();
        public Dictionary<string, ICommand> Commands => null;

        // Does not accept any params of its own (typically delegated to by parent)
        public bool Parse(string[] _params)
        {
            // Always false: these arguments are parsed as part of the parent command.
            return false;
        }

        // Does nothing (it is a component class)
        public Task<bool> Execute()
        {
            // Never meant to run by itself, so it reports failure.
            return Task.FromResult(false);
        }
    }
}
