/*
 * Applies a links file to a project. It first sets the default file and message handlers, the
 * resource info and the license modules, and then, if one is set, points the project info at a
 * central prefabs folder. It then hands the project path and the links file to the swizzler, which
 * reports progress to the console. A missing prefabs folder only produces a warning, and the
 * swizzle still runs.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;

namespace ProjectTool.Commands.Links
{
	class LinksApplyCommand : ICommand
	{
		public string Description => "Attempt to apply altered prefab links to the game files.";

		public bool Parse(string[] _params)
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;
		private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "SOURCE", CommandArg.Mandatory("Path to Project YYP to be altered") },
			{ "LINKSFILE", CommandArg.Mandatory("Path and file name of the links file to be applied.") }
		};
		public Dictionary<string, CommandArg> Args => mArgs;

		public bool Execute()
		{
			FileIO.SetDefaultFileFunctions();
			MessageIO.SetDefaultMessageFunctions();
			ResourceInfo.FindAllResources();
			GMProject.LicenseModules = new AllOptionsList();

			string sourceYYPPath = mArgs["SOURCE"].Value;
			string linksFilename = mArgs["LINKSFILE"].Value;

			// check if provided with a central prefabs folder path. Must do this AFTER setting the base project info above
			string prefabsRoot = GMTool.GMTool.PrefabsFolder;
			if (!String.IsNullOrEmpty(prefabsRoot))
			{
				ProjectInfo.PrefabCentralPaths = new SolbeTec.Resources.Prefabs.PrefabCentralPaths(prefabsRoot);
				Console.WriteLine("Using central prefabs folder: " + prefabsRoot);
			}
			else
			{
				Console.WriteLine("WARNING: No central prefabs folder path set!");
			}

			try
			{
				// Progress text goes straight to Console.WriteLine. Any exception thrown during
				// the swizzle becomes a failure message plus the exception text, and the command
				// returns false.
				LinkSwizzler.Swizzle(sourceYYPPath, linksFilename, Console.WriteLine);
			}
			catch (Exception ex)
			{
				Console.WriteLine("LINKS APPLY command failed.");
				Console.WriteLine(ex.Message);
				return false;
			}

			return true;
		}
	}
}
