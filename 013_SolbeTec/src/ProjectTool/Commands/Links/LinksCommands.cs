/*
 * Parent command for prefab link work: a static table maps seven subcommand names, matched
 * case-insensitively, to their command objects. It takes no arguments of its own, and executing it
 * directly writes help under LINKS and returns false.
 */
using GMTool.Commands;

namespace ProjectTool.Commands.Links;

internal class LinksCommands : ICommand
{
	public string Description => "Links commands";
	#region ICommand member implementations

	public bool Parse(string[]? _params)
	{
		return false;
	}

	private static readonly Dictionary<string, ICommand> mCommands = new( StringComparer.OrdinalIgnoreCase )
	{
		//Command List
		{ "GET", new LinksGetCommand() },
		{ "APPLY", new LinksApplyCommand() },
		{ "CHANGE", new LinksChangeCommand() },
		{ "FREQUENCY", new LinksFrequencyCommand() },
		{ "LIST", new LinksListCommand() },
		{ "LIBS", new LinksLibsCommand() },
		{ "NULL", new LinksNullCommand() }
	};

	public Dictionary<string, ICommand> Commands => mCommands;

	public Dictionary<string, CommandArg> Args => null;

	public Task<bool> Execute()
	{
		HelpCommand.WriteCommandHelp("LINKS", this);
		return Task.FromResult(false);
	}
	#endregion
}
