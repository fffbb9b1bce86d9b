/*
 * Lists the prefab libraries a project needs, directly or through other libraries, as
 * PrefabsTransitivelyNeeded reports them. The SOURCE project is loaded with LoadProjectBasic after
 * the shared setup, and the central prefabs folder is used only when one is set.
 */
using SolbeTec.Resources.Prefabs;
using GMTool.Commands;
using SolbeTec.Resources;

namespace ProjectTool.Commands.Links;

internal class LinksLibsCommand : ICommand
{
	public string Description => "Obtain a list of all dependency Prefab libraries needed by the game.";

	#region ICommand member implementations

	public bool Parse( string[] _params )
	{
		return false;
	}

	public Dictionary<string, ICommand> Commands => null;

	private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
	{
		// Fields which are mandatory use the Mandatory static function
		{"SOURCE", CommandArg.Mandatory( "Path to Project YYP to scan" )}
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
			Console.WriteLine( "Scanning game " + source + ":" );

			var gameProject = SolbeTec.Resources.GMProject.LoadProjectBasic( source, true );
			// ToArray materialises the sequence once, so its Length can be printed before the loop
			// walks the same items.
			var list = gameProject.PrefabsTransitivelyNeeded().ToArray();
			
			Console.WriteLine($"Game depends on {list.Length} x prefab libraries.");
			foreach (var lib in list)
			{
				// A library whose PackageIdAndVersion is null prints an empty line instead of
				// throwing, so the printed count still matches the number of lines.
				Console.WriteLine(lib.mPrefabMetadata.PackageIdAndVersion ?? "");
			}
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS LIBS command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}

		return Task.FromResult( true );
	}

	#endregion
}
