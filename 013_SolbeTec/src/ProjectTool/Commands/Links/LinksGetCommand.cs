/*
 * Writes a report of a project's prefab links to a text file by calling
 * LinkSwizzler.MakeSwizzleFileForGame with the SOURCE project, the OUTPUT path, Console.WriteLine
 * for messages and true as its last flag. It runs the same setup as the other link commands first:
 * default file and message functions, resource discovery and an AllOptionsList for license
 * modules. Without a central prefabs folder it warns but still tries.
 */
using GMTool.Commands;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;

namespace ProjectTool.Commands.Links;

internal class LinksGetCommand : ICommand
{
	public string Description => "Get a report of all the prefab links from the game project in a text file.";

	#region ICommand member implementations

	public bool Parse( string[] _params )
	{
		return false;
	}

	public Dictionary<string, ICommand> Commands => null;

	private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
	{
		// Fields which are mandatory use the Mandatory static function
		{"SOURCE", CommandArg.Mandatory( "Path to Project YYP" )},
		{"OUTPUT", CommandArg.Mandatory( "Path and file name for the output links file." )}
	};

	public Dictionary<string, CommandArg> Args => mArgs;

	public Task<bool> Execute()
	{
		FileIO.SetDefaultFileFunctions();
		MessageIO.SetDefaultMessageFunctions();

		ResourceInfo.FindAllResources();
		GMProject.LicenseModules = new AllOptionsList();

		string source = mArgs["SOURCE"].Value;
		var linksOutput = mArgs["OUTPUT"].Value;
		var prefabsRoot = CommandGlobals.PrefabsFolder;

		if ( !string.IsNullOrEmpty( prefabsRoot ) )
		{
			var paths = new PrefabCentralPaths( prefabsRoot );
			ProjectInfo.PrefabCentralPaths = paths;
			Console.WriteLine( "Using central prefabs folder: " + prefabsRoot );
		}
		else
		{
			Console.WriteLine( "WARNING: No central prefabs folder path set!" );
		}
		
	   // Both paths are passed as given; any exception is printed and turns into false, otherwise
	   // the command returns true.
	   try
	   {
		   LinkSwizzler.MakeSwizzleFileForGame( source, linksOutput, Console.WriteLine, true );
	   }
	   catch ( Exception e )
	   {
	       Console.WriteLine( "LINKS GET command failed." );
	       Console.WriteLine( e.Message );
	       return Task.FromResult( false );
	   }
		return Task.FromResult( true );
	}

	#endregion
}
