/*
 * Base for commands with no subcommands: Commands is null, and by default there are no arguments
 * and Parse matches nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GMTool.Commands
{

public abstract class LeafCommand : ICommand
{
  public abstract string Description { get; }

  public abstract Task<bool> Execute();

  public virtual Dictionary<string, CommandArg> Args => null;

  public virtual bool Parse(string[] _params) => false;

  Dictionary<string, ICommand> ICommand.Commands => null;

}
}
