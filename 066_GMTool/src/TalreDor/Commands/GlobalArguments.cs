/*
 * Holds arguments accepted by every command; Args is virtual and unset here, so it is null unless
 * a derived class supplies the set. It never runs as a command.
 */
namespace TalreDor.Commands;

public class GlobalArguments : ICommand
{
    public String Description
    {
        get { return "Arguments available on all commands"; }
    }

    public Dictionary<String, ICommand>? Commands
    {
        get { return null; }
    }

    public virtual Dictionary<String, CommandArg>? Args { get; }

    public bool Parse(String[]? _params)
    {
        return false;
    }

    public bool Execute()
    {
        return false;
    }
}
