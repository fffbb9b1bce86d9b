/*
 * Rewrites prefab links in a project from one package version to another. OLD is tried first as a
 * package ID with a version, then as a bare package ID that matches every version; NEW must parse
 * as a version on its own. Unlike APPLY and GET, this command refuses to run without a central
 * prefabs folder. The replacement link is built from the package ID and NEW, then
 * ChangeLinkApplicator.ApplyLinkChange makes the edit, and its success flag becomes the result.
 */
using GMTool.Commands;
using UnknownCommandError = SolbeTec.Resources.Prefabs.UnknownCommandError;
using PackageIdAndVersion = SolbeTec.Resources.Prefabs.PackageIdAndVersion;
using PackageIdentifierParser = SolbeTec.Resources.Prefabs.PackageIdentifierParser;
using PrefabCentralPaths = SolbeTec.Resources.Prefabs.PrefabCentralPaths;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;

namespace ProjectTool.Commands.Links;

internal class LinksChangeCommand : ICommand
{
	public string Description => "Change prefab links from one collection version to another.";

	#region ICommand member implementations

	public bool Parse( string[] _params )
	{
		return false;
	}

	public Dictionary<string, ICommand> Commands => null;

	private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
	{
		// Fields which are mandatory use the Mandatory static function
		{"PROJECT", CommandArg.Mandatory( "Path to YYP of project to be altered" )},
		{"OLD", CommandArg.Mandatory( "Link to be replaced, eg: com.dinosaurs-1.0 or com.dinosaurs to match all versions" )},
		{"NEW", CommandArg.Mandatory( "The desired new version, higher or lower, eg: 1.1 or 1.0" )},
	};

	public Dictionary<string, CommandArg> Args => mArgs;

	public Task<bool> Execute()
	{
		FileIO.SetDefaultFileFunctions();
		MessageIO.SetDefaultMessageFunctions();

		ResourceInfo.FindAllResources();
		GMProject.LicenseModules = new AllOptionsList();

		string source = mArgs["PROJECT"].Value;
		var oldLink = mArgs["OLD"].Value;
		var newLink = mArgs["NEW"].Value;
		string prefabsRoot = CommandGlobals.PrefabsFolder;

		try
		{
			// allVersions only chooses the wording of the message printed below; ApplyLinkChange
			// is given the raw OLD text, not this flag.
			bool allVersions = false;
			string packageId = "";
			if ( PackageIdentifierParser.CanParse( oldLink ) )
			{
				allVersions = false;
				// For a versioned OLD only the package ID part is kept, so the old version never
				// reaches the new link.
				var pav = PackageIdAndVersion.Parse( oldLink );
				packageId = pav.PackageID;
			}
			else if ( PackageIdentifierParser.CanParseLibNameOnly( oldLink ) )
			{
				allVersions = true;
				packageId = oldLink;
			}
			else
			{
				Console.WriteLine( "Invalid prefab package and version syntax: " + oldLink );
				Console.WriteLine( "Either supply package ID and version, or just package ID alone to match all versions." );
				return Task.FromResult( false );
			}

			if ( !PackageIdentifierParser.CanParseVersion( newLink ) )
			{
				Console.WriteLine( "Invalid version number syntax: " + newLink );
				return Task.FromResult( false );
			}

			if ( string.IsNullOrEmpty( prefabsRoot ) )
			{
				Console.WriteLine( "WARNING: Prefabs folder path must be set!" );
				return Task.FromResult( false );
			}

			var paths = new PrefabCentralPaths( prefabsRoot );
			ProjectInfo.PrefabCentralPaths = paths;

			// For example, OLD com.dinosaurs with NEW 1.1 takes the name-only branch and gives
			// com.dinosaurs-1.1.
			var newLinkFull = packageId + '-' + newLink;
			var matching = allVersions ? "all package versions of" : "exact-match";
			Console.WriteLine($"Changing {matching} {oldLink} to {newLinkFull}");
			// The count of changed links is printed even when success is false, so a partial
			// change still shows how far it got.
			var (success, howMany) = ChangeLinkApplicator.ApplyLinkChange( source, paths, oldLink, newLinkFull );
			Console.WriteLine($"Changed {howMany} links in total");
			if (!success)
			{
				Console.WriteLine("WARNING: One or more failures were encountered during the link change process. The project may not load.");
			}

			return Task.FromResult( success);
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS CHANGE command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}
	}

	#endregion
}
