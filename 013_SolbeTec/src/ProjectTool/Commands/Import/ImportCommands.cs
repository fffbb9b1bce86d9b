/*
 * Acts as a parent command that only routes: its static table maps the subcommand YY to
 * ImportYYResource, it takes no arguments, and executing it directly writes help under IMPORT and
 * returns false.
 */
using GMTool.Commands;

namespace ProjectTool.Commands.Import;

internal class ImportCommands : ICommand
{
	public string Description => "Import commands";
	#region ICommand member implementations

	public bool Parse(string[]? _params)
	{
		return false;
	}

	private static readonly Dictionary<string, ICommand> mCommands = new( StringComparer.OrdinalIgnoreCase )
	{
		//Command List
		{"YY", new ImportYYResource() }
	};

	public Dictionary<string, ICommand> Commands => mCommands;

	public Dictionary<string, CommandArg> Args => null;

	public Task<bool> Execute()
	{
		HelpCommand.WriteCommandHelp("IMPORT", this);
		return Task.FromResult(false);
	}
	#endregion
}
