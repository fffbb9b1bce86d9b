using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;

namespace ProjectTool.Commands.Links
{
	/// <summary>
	/// Loads a project so unresolved prefab links become null, then saves it if any were found.
	/// </summary>
	class LinksNullCommand : ICommand
	{
		public string Description => "Set all unresolved outward prefab links to null.";

		public bool Parse(string[] _params)
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;
		private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "SOURCE", CommandArg.Mandatory("Path to YYP of project to examine, and set broken links to null" ) }
		};
		public Dictionary<string, CommandArg> Args => mArgs;

		public bool Execute()
		{
			FileIO.SetDefaultFileFunctions();
			MessageIO.SetDefaultMessageFunctions();
			ResourceInfo.FindAllResources();
			GMProject.LicenseModules = new AllOptionsList();

			string sourceYYPPath = mArgs["SOURCE"].Value;

			string prefabsRoot = GMTool.GMTool.PrefabsFolder;
			if (!String.IsNullOrEmpty(prefabsRoot))
			{
				new SolbeTec.Resources.Prefabs.PrefabCentralPaths(prefabsRoot);
			}

			try
			{
				Console.WriteLine("Scanning for broken links in " + sourceYYPPath);

				List<LookupFailDecisionMessage> resourcesNulledOut = new();
				GMProject? gameProject = null;

				// Every failed lookup is recorded by the chooser, which is how broken links are
				// counted.
				var settings = new SerialiserSettings(allowExceptions: true, simplifyExceptions: false,
					exceptionChooserDelegate: (LookupFailDecisionMessage message) =>
					{
						resourcesNulledOut.Add(message);
						return false; // return false, to not attempt repair (give a chained exception)
					});

				// Loaded versioned, unlike the listing commands, because the result is saved back.
				ProjectInfo.LoadProjectOnTask(
					fileName: sourceYYPPath,
					versioned: true,
					settings: settings,
					keepOpen: false,
					onLoadSuccess: (loadSuccess) =>
					{
						gameProject = (GMProject)loadSuccess.Resource;
					},
					onLoadProgressBarUpdate: (_progress) =>
					{ /* Silence */ },
					onLoadFailed: (loadFailure) =>
					{
						// Rethrown so a load failure reaches the catch below instead of being
						// silently dropped.
						throw loadFailure.SerialiseException;
					}
				).Wait();

				// Covers a load that neither succeeded nor called the failure handler.
				if (gameProject == null)
				{
					Console.WriteLine("Failed to load project: " + sourceYYPPath);
					return false;
				}

				Console.WriteLine($"Found {resourcesNulledOut.Count} broken links.");
				// With no broken links nothing is saved and the project files stay untouched.
				if (resourcesNulledOut.Count > 0)
				{
					var distictMessages = DistinctLineReportWithCounts(
						resourcesNulledOut.Select(cannotResolveMsg));

					foreach (var line in distictMessages)
						Console.WriteLine(line);

					// A null result means the save succeeded; anything else is treated as failure.
					string? SaveResult = CoreResourcesSupport.SaveProject(gameProject);
					if (SaveResult == null)
					{
						Console.WriteLine("Project saved successfully.");
					}
					else
					{
						Console.WriteLine("Failed to save project");
						return false;
					}

					string cannotResolveMsg(LookupFailDecisionMessage message)
					{
						return $" - Cannot resolve '{message.ResourceSymbolicLink.UIString}' in '{message.ReferrerFileId.PackageIdAndVersionLinkMessage} {message.ReferrerFileId.ResourceRelPath}'";
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("LINKS NULL command failed.");
				Console.WriteLine(ex.Message);
				return false;
			}

			return true;
		}
		/// <summary>
		/// Groups identical strings (ordinal comparison) in order of first appearance,
		/// and appends '(x{count})' to each one whose count is greater than one.
		/// <br/>
		/// For example: [A, A, A, B, B, C, D, D, E] becomes [A (x3), B (x2), C, D (x2), E].
		/// </summary>
		/// <param name="sorted">The strings to perform the group-based concatenation on.</param>
		/// <returns>The strings with non-uniqueness/grouping abated for display purposes.</returns>
		public static List<string> DistinctLineReportWithCounts(IEnumerable<string> sorted)
		{
			// GroupBy keeps first-appearance order, so input need not be sorted despite the
			// parameter name.
			var mergedLines = sorted
				.GroupBy(s => s, StringComparer.Ordinal)
				.Select(g =>
				{
					var count = g.Count();
					return count == 1 ? g.Key : $"{g.Key} (x{count})";
				});

			return mergedLines.ToList();
		}
	}
}
