/*
 * Parent command for JSON work, holding FORMAT as its only subcommand; executing it directly
 * writes help under the JSON label and returns false.
 */
using GMTool.Commands;

namespace ProjectTool.Commands.Json;

internal class JsonCommands : ICommand
{
	public string Description => "JSON processing commands";

	#region ICommand member implementations

	public bool Parse(string[] _params)
	{
		return false;
	}

	/// <summary>
	/// Keys compare case-insensitively, so format and FORMAT name the same entry.
	/// </summary>
	private static readonly Dictionary<string, ICommand> mCommands = new( StringComparer.OrdinalIgnoreCase )
	{
		//Command List
		{ "FORMAT", new JsonFormatCommand() }
	};

	public Dictionary<string, ICommand> Commands => mCommands;

	public Dictionary<string, CommandArg> Args => null;

	public Task<bool> Execute()
	{
		HelpCommand.WriteCommandHelp("JSON", this);
		return Task.FromResult(false);
	}
	#endregion
}
