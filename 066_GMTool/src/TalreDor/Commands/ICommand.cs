/*
 * Every command exposes a description, optional subcommands and arguments; GetCommand calls Parse
 * first and fills Args from name=value tokens only when Parse returns false, then the caller runs
 * Execute.
 */
namespace TalreDor.Commands;

public interface IAdditionalCommandDescription
{
    string[] DescriptionAfterArgs {
        get;
    }
}

public interface ICommand
{
    String Description { get; }
    Dictionary<String, ICommand>? Commands { get; }
    Dictionary<String, CommandArg>? Args { get; }

    bool Parse(String[]? _params);

    bool Execute();
}
