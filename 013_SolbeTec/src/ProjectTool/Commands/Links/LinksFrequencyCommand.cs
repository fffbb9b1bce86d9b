/*
 * Prints how often each linked resource is used by a project. After the shared setup of file and
 * message functions, resource discovery and license modules, it points ProjectInfo at the central
 * prefabs folder when one is set. It then loads the SOURCE project with LoadProjectBasic and
 * writes one line for each entry of ResourceUsageFrequencyTable(false).
 */
using SolbeTec.Resources.Prefabs;
using GMTool.Commands;
using SolbeTec.Resources;

namespace ProjectTool.Commands.Links;

internal class LinksFrequencyCommand : ICommand
{
	public string Description => "Obtain a frequency table of all dependency links needed by the game.";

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
		// Unlike GET and APPLY, a missing prefabs folder is skipped here with no warning.
		if ( !string.IsNullOrEmpty( prefabsRoot ) )
		{
			ProjectInfo.PrefabCentralPaths = new PrefabCentralPaths( prefabsRoot );
		}

		try
		{
			Console.WriteLine( "Scanning game " + source + ":" );

			var gameProject = SolbeTec.Resources.GMProject.LoadProjectBasic( source, true );
			var list = gameProject.ResourceUsageFrequencyTable(false);
			
			// Each line reads count, owning project name, then resource path, in the order the
			// table returns them; nothing here sorts or totals the entries.
			foreach (var (serialiser, count) in list)
			{
				Console.WriteLine($"{count}, {serialiser.project.name}, {serialiser.path}");
			}
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS FREQUENCY command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}

		return Task.FromResult( true );
	}

	#endregion
}
