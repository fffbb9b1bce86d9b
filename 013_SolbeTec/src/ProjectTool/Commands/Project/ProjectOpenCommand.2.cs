/*
 * Opens an existing project file named by SOURCE through the shared project loader, using the
 * global format, version-forcing and cleanup settings. The project directory and version flag are
 * set before loading, the load message is printed, and in one-shot mode with cleanup on, the
 * conversion root is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GMTool.Commands;
using SolbeTec;

namespace ProjectTool.Commands.Project;

class ProjectOpenCommand : ICommand
{
	public string Description => "Open a project";

	public Dictionary<string, ICommand> Commands => null;

    public Dictionary<string, CommandArg> Args => mArgs;

	public bool Parse(string[] _params)
	{
		return false;
	}

	private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"SOURCE",
			CommandArg.Mandatory("Path to Project YYP")
		}
	};

	public bool Execute()
	{
		string text = mArgs["SOURCE"].Value;
		string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
		// Cleanup happens only when the tool runs a single command and CLEANUP is "TRUE" in any
		// letter case.
		bool flag = GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();
		bool forceVers = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.FORCEVERS0].Value.ToUpper();
		if (!File.Exists(text))
		{
			Console.WriteLine("Project File '{0}' does not exist!", text);
			return false;
		}
		DefaultMacros.ProjectDir = Path.GetDirectoryName(text);
		ProjectLoader.ForceVers0 = forceVers;
		LoadResult loadResult = ProjectLoader.Load(ref text, format);
		Console.WriteLine(loadResult.Message);
		try
		{
			if (flag && Directory.Exists(FormatsCommand.ConvRoot))
			{
				Directory.Delete(FormatsCommand.ConvRoot, true);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine("Open: Failed to cleanup - " + ex.Message);
			Console.WriteLine(ex.StackTrace);
		}

		// A cleanup failure is only logged, so the result is always the load's success.
		return loadResult.Success;
	}
}
