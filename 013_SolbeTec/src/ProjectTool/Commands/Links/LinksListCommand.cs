/*
 * Prints every resource a project uses from other projects, as FindRemoteResources returns them,
 * after the shared setup and the optional central prefabs folder. The SOURCE project is loaded
 * with LoadProjectBasic, and any exception is reported and turns into false.
 */
using GMTool.Commands;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;

namespace ProjectTool.Commands.Links;

internal class LinksListCommand : ICommand
{
	public string Description => "Obtain a list of all Prefab dependency links needed by the game.";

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
		var prefabsRoot = CommandGlobals.PrefabsFolder;

		if ( !string.IsNullOrEmpty( prefabsRoot ) )
		{
			ProjectInfo.PrefabCentralPaths = new PrefabCentralPaths( prefabsRoot );
		}

		try
		{
			Console.WriteLine( "Scanning game " + source + ":" );

			var gameProject = SolbeTec.Resources.GMProject.LoadProjectBasic( source, true );

			var externalResources = gameProject.FindRemoteResources();
			// Sorting by owning project name and then by path keeps each project's resources
			// together; for example, paths a/b and a/c under the same project print in that order.
			var sortedResources = externalResources.OrderBy( x => x.project.name ).ThenBy( x => x.path );
			foreach ( var res in sortedResources )
			{
				// Each line shows the resource name, not the path it was sorted by.
				Console.WriteLine(res.project.name + ", " + res.name);
			}
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS LIST command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}

		return Task.FromResult( true );
	}

	#endregion
}
