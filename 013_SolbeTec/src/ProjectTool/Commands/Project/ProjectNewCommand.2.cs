/*
 * Creates a project from the mandatory name and destination arguments plus the global format
 * setting, then saves it at once through the shared project loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GMTool.Commands;
using SolbeTec;

namespace ProjectTool.Commands.Project;

class ProjectNewCommand : ICommand
{
	public string Description => "Create a new project";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;

	public bool Parse(string[] _params)
	{
		return false;
	}

	private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"NAME",
			CommandArg.Mandatory("Name of Project")
		},
		{
			"DESTINATION",
			CommandArg.Mandatory("Path to Save")
		}
	};

	public bool Execute()
	{
		string text = mArgs["NAME"].Value;
		string text2 = mArgs["DESTINATION"].Value;
		string text3 = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
		// A relative destination is resolved against the program path, so "out/Game.yyp" becomes
		// ProgramPath/out/Game.yyp.
		if (!Path.IsPathRooted(text2))
		{
			text2 = Path.Combine(GMTool.GMTool.ProgramPath, text2);
		}
		Console.WriteLine("Creating new project '{0}' at '{1}' with format '{2}'.", text, text2, text3);
		if (!ProjectLoader.Create(text, text2, text3))
		{
			DefaultMacros.ProjectDir = Path.GetDirectoryName(text2);
			Console.WriteLine("Could not create project!");
			return false;
		}
		// The command succeeds only if this save also succeeds after the create.
		return ProjectLoader.Save(text2, string.Empty);
	}
}
