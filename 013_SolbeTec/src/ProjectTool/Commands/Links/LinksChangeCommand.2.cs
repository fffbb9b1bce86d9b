/*
 * Rewrites prefab links in a project from one package version to another. OLD is either a package
 * ID with a version, which matches that exact version, or a bare package ID, which matches every
 * version. NEW must be a version number on its own, and the full new link is built by joining the
 * package ID from OLD to that version. Unlike the scanning link commands, this one refuses to run
 * without a prefabs folder, and its result is the success flag returned by the link applicator.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;

namespace ProjectTool.Commands.Links
{
	class LinksChangeCommand : ICommand
	{
		public string Description => "Change prefab links from one collection version to another.";

		public bool Parse(string[] _params)
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;
		private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "PROJECT", CommandArg.Mandatory("Path to YYP of project to be altered") },
			{ "OLD", CommandArg.Mandatory("Link to be replaced, eg: com.dinosaurs-1.0 or com.dinosaurs to match all versions") },
			{ "NEW", CommandArg.Mandatory("The desired new version, higher or lower, eg: 1.1 or 1.0") }
		};
		public Dictionary<string, CommandArg> Args => mArgs;

		public bool Execute()
		{
			FileIO.SetDefaultFileFunctions();
			MessageIO.SetDefaultMessageFunctions();
			ResourceInfo.FindAllResources();
			GMProject.LicenseModules = new AllOptionsList();
			string sgxProjectPath = mArgs["PROJECT"].Value;
			string oldParam = mArgs["OLD"].Value;
			string newLinkVersion = mArgs["NEW"].Value;
			string prefabsRoot = GMTool.GMTool.PrefabsFolder;
			try
			{
				Boolean oldMatchesAllVersions = false;
				string oldPackageId = "";
				// The full ID-and-version form is tried first, and only text that fails it is
				// tested as a bare ID. When OLD parses in full, only its package ID part is kept
				// for building the new link, and its version is dropped.
				if (PackageIdentifierParser.CanParse(oldParam))
				{
					oldMatchesAllVersions = false;
					oldPackageId = PackageIdAndVersion.Parse(oldParam).PackageID;
				}
				else if (PackageIdentifierParser.CanParseLibNameOnly(oldParam))
				{
					oldMatchesAllVersions = true;
					oldPackageId = oldParam;
				}
				else
				{
					Console.WriteLine("Invalid prefab package and version syntax: " + oldParam);
					Console.WriteLine("Either supply package ID and version, or just package ID alone to match all versions.");
					return false;
				}
				// can also be a lesser version number, don't need to check for package id separator

				if (!PackageIdentifierParser.CanParseVersion(newLinkVersion))
				{
					Console.WriteLine("Invalid version number syntax: " + newLinkVersion);
					return false;
				}
				
				if (String.IsNullOrEmpty(prefabsRoot))
				{
					Console.WriteLine("WARNING: Prefabs folder path must be set!");
					return false;
				}

				PrefabCentralPaths prefabPaths = new PrefabCentralPaths(prefabsRoot);
				ProjectInfo.PrefabCentralPaths = prefabPaths;
				// If the parsed ID is com.dinosaurs and NEW is 1.1, the new link is
				// com.dinosaurs-1.1. The original OLD text, not the ID alone, is passed as the
				// pattern to replace, so an exact-version OLD still matches only that version.
				string newParam = oldPackageId + "-" + newLinkVersion;
				string action = oldMatchesAllVersions ? "all package versions of" : "exact-match";
				Console.WriteLine($"Changing {action} {oldParam} to {newParam}");
				(bool success, int changedCount) = ChangeLinkApplicator.ApplyLinkChange(sgxProjectPath, prefabPaths, oldParam, newParam);
				// The count is printed even when success is false, so a failed run still shows how
				// many links were rewritten before the warning.
				Console.WriteLine($"Changed {changedCount} links in total");
				if (!success)
				{
					Console.WriteLine("WARNING: One or more failures were encountered during the link change process. The project may not load.");
				}
				return success;
			}
			catch (Exception ex)
			{
				Console.WriteLine("LINKS CHANGE command failed.");
				Console.WriteLine(ex.Message);
				return false;
			}
		}
	}
}
