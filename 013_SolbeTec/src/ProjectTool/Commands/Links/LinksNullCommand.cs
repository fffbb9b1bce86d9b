/*
 * Loads a project so that each link it cannot resolve is recorded and nulled, reports those links,
 * and saves the project when any were found. The serialiser settings carry a callback that
 * collects each lookup failure and answers false. The loaded project comes back through a success
 * callback while the loading task is waited on.
 */
using System.Collections.Generic;
using GMTool.Commands;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;

namespace ProjectTool.Commands.Links;

internal class LinksNullCommand : ICommand
{
	public string Description => "Set all unresolved outward prefab links to null.";

	#region ICommand member implementations

	public bool Parse( string[] _params )
	{
		return false;
	}

	public Dictionary<string, ICommand> Commands => null;

	private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
	{
		// Fields which are mandatory use the Mandatory static function
		{"SOURCE", CommandArg.Mandatory( "Path to YYP of project to examine, and set broken links to null" )}
	};

	public Dictionary<string, CommandArg> Args => mArgs;

	public Task<bool> Execute()
	{
		FileIO.SetDefaultFileFunctions();
		MessageIO.SetDefaultMessageFunctions();

		ResourceInfo.FindAllResources();
		GMProject.LicenseModules = new AllOptionsList();

		string source = mArgs["SOURCE"].Value;

		// Scan most recently used local/global prefabs
		var prefabsRoot = CommandGlobals.PrefabsFolder;
		if ( !string.IsNullOrEmpty( prefabsRoot ) )
		{
			ProjectInfo.PrefabCentralPaths = new PrefabCentralPaths( prefabsRoot );
		}

		try
		{
			Console.WriteLine( "Scanning for broken links in " + source );

			// This list is filled by the settings callback during loading; its count decides
			// whether anything is printed or saved.
			List<SolbeTec.Resources.YYPSerialiser.LookupFailDecisionMessage> resourcesNulledOut = [];
			static string cannotResolveMsg(SolbeTec.Resources.YYPSerialiser.LookupFailDecisionMessage message) =>
				$" - Cannot resolve '{message.ResourceSymbolicLink.UIString}' in '{message.ReferrerFileId.PackageIdAndVersionLinkMessage} {message.ReferrerFileId.ResourceRelPath}'";

			var settings = new SolbeTec.Resources.YYPSerialiser.SerialiserSettings(true, false, _ =>
			{
				// chooseExceptionOverNull
				resourcesNulledOut.Add(_);
				return false; // answer false to all failure prompts
			}, false);

			SolbeTec.Resources.GMProject gameProject = null;
			// Wait blocks until loading ends, so gameProject and resourcesNulledOut are complete
			// before they are read below; a load failure rethrows its SerialiseException.
			SolbeTec.Resources.ProjectInfo.LoadProjectOnTask(source, true, settings, false,
				loadSuccess => { gameProject = (SolbeTec.Resources.GMProject)loadSuccess.Resource; },
				_ =>
				{
					// onProgress
				},
				loadFailure => { throw loadFailure.SerialiseException; }).Wait();

			// gameProject stays null if the success callback never ran.
			if (gameProject == null)
			{
				Console.WriteLine("Failed to load project: " + source);
				return Task.FromResult( false );
			}
			
			Console.WriteLine($"Found {resourcesNulledOut.Count} broken links.");
			// With zero broken links nothing is saved, and the command still returns true.
			if ( resourcesNulledOut.Count > 0 )
			{
				var list = DistinctLineReportWithCounts( resourcesNulledOut.Select( cannotResolveMsg ) );
				foreach ( var entry in list )
				{
					Console.WriteLine(entry);
				}

				// Save GMP now
				string errorOrNull = SolbeTec.CoreResourcesSupport.SaveProject( gameProject )?.Message;

				if (errorOrNull == null)
				{
					Console.WriteLine("Project saved successfully.");
				}
				else
				{
					Console.WriteLine("Failed to save project");
					return Task.FromResult( false );
				}
			}
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS NULL command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}

		return Task.FromResult( true );
	}

	/// <summary>
	/// Distinct lines, and if a line occurs, say, three times, then one occurrence followed by " (x3)".
	/// </summary>
	public static List<string> DistinctLineReportWithCounts(IEnumerable<string> sorted)
	{
		// Grouping is ordinal, so lines that differ only in case stay apart, and groups keep the
		// order of each line's first appearance; for example, a, b, a gives "a (x2)" then "b", and
		// empty input gives an empty list.
		return sorted
			.GroupBy(s => s, StringComparer.Ordinal)
			.Select(g =>
			{
				int count = g.Count();
				return count == 1 ? g.Key : $"{g.Key} (x{count})";
			})
			.ToList();
	}
	#endregion
}
