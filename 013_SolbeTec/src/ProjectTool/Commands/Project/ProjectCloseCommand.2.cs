/*
 * Closes whatever project the shared loader holds; it takes no arguments or subcommands and always
 * reports success.
 */
using System.Collections.Generic;
using GMTool.Commands;

namespace ProjectTool.Commands.Project;

class ProjectCloseCommand : ICommand
{
	public string Description => "Close the currently opened project";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => null;

	public bool Parse(string[] _params)
	{
		return false;
	}

	public bool Execute()
	{
		ProjectLoader.Close();
		return true;
	}
}
