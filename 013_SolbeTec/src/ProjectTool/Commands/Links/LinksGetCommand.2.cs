/*
 * Writes a links file that reports the prefab links of a project. After the shared setup it
 * registers a central prefabs folder when one is set, then asks the swizzler to write the report
 * to OUTPUT, with progress sent to the console. Both SOURCE and OUTPUT are mandatory.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;

namespace ProjectTool.Commands.Links
{
	class LinksGetCommand : ICommand
	{
		public string Description => "Get a report of all the prefab links from the game project in a text file.";

		public bool Parse(string[] _params)
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;
		private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "SOURCE", CommandArg.Mandatory("Path to Project YYP") },
			{ "OUTPUT", CommandArg.Mandatory("Path and file name for the output links file.") }
		};
		public Dictionary<string, CommandArg> Args => mArgs;

		public bool Execute()
		{
			FileIO.SetDefaultFileFunctions();
			MessageIO.SetDefaultMessageFunctions();
			ResourceInfo.FindAllResources();
			GMProject.LicenseModules = new AllOptionsList();

			string sourceYYPPath = mArgs["SOURCE"].Value;
			string swizzleFileOutputPath = mArgs["OUTPUT"].Value;

			// check if provided with a central prefabs folder path. Must do this AFTER setting the base project info above
			string prefabsRoot = GMTool.GMTool.PrefabsFolder;
			// Without a prefabs folder the command only prints a warning and still goes on to
			// write the report.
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
				// Exceptions from reading the project or writing OUTPUT end up here as a failure
				// message plus the exception text, and the command returns false.
				LinkSwizzler.MakeSwizzleFileForGame(sourceYYPPath, swizzleFileOutputPath, Console.WriteLine);
			}
			catch (Exception ex)
			{
				Console.WriteLine("LINKS GET command failed.");
				Console.WriteLine(ex.Message);
				return false;
			}

			return true;
		}
	}
}
