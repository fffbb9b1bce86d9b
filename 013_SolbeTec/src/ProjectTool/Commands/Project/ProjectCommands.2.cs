/*
 * Groups the project subcommands under one command: the word after it is looked up, ignoring case,
 * in a table of new, open, close and save handlers.
 */
using System;
using System.Collections.Generic;
using GMTool.Commands;

namespace ProjectTool.Commands.Project;

class ProjectCommands : ICommand
{
	public string Description => "Project commands";

	private static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"NEW",
			new ProjectNewCommand()
		},
		{
			"OPEN",
			new ProjectOpenCommand()
		},
		{
			"CLOSE",
			new ProjectCloseCommand()
		},
		{
			"SAVE",
			new ProjectSaveCommand()
		}
	};

	public Dictionary<string, ICommand> Commands => mCommands;

	public Dictionary<string, CommandArg> Args => null;

	public bool Parse(string[] _params)
	{
		return false;
	}

	public bool Execute()
	{
		// Reached with no subcommand, so it prints this table as help and returns false.
		HelpCommand.WriteCommandHelp("PROJECT", this);
		return false;
	}
}
