/*
 * Applies a links file to a project by handing the SOURCE project path and the LINKSFILE path to
 * LinkSwizzler.Swizzle, which reports through Console.WriteLine. Before that it installs the
 * default file and message functions, runs ResourceInfo.FindAllResources and sets
 * GMProject.LicenseModules to an AllOptionsList, the same setup the other link commands run first.
 * A central prefabs folder is optional here: without one it only warns and goes on.
 */
using GMTool.Commands;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser.LinkSwizzle;

namespace ProjectTool.Commands.Links;

internal class LinksApplyCommand : ICommand
{
	public string Description => "Attempt to apply altered prefab links to the game files.";

	#region ICommand member implementations

	public bool Parse( string[] _params )
	{
		return false;
	}

	public Dictionary<string, ICommand> Commands => null;

	private static readonly Dictionary<string, CommandArg> mArgs = new( StringComparer.OrdinalIgnoreCase )
	{
		// Fields which are mandatory use the Mandatory static function
		{"SOURCE", CommandArg.Mandatory( "Path to Project YYP to be altered" )},
		{"LINKSFILE", CommandArg.Mandatory( "Path and file name of the links file to be applied." )}
	};

	public Dictionary<string, CommandArg> Args => mArgs;

	public Task<bool> Execute()
	{
		FileIO.SetDefaultFileFunctions();
		MessageIO.SetDefaultMessageFunctions();

		ResourceInfo.FindAllResources();
		GMProject.LicenseModules = new AllOptionsList();

		string source = mArgs["SOURCE"].Value;
		var linksFile = mArgs["LINKSFILE"].Value;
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
		
		// Any exception from the swizzle ends the command with false after printing its message;
		// otherwise it returns true.
		try
		{
			LinkSwizzler.Swizzle( source, linksFile, Console.WriteLine );
		}
		catch ( Exception e )
		{
			Console.WriteLine( "LINKS APPLY command failed." );
			Console.WriteLine( e.Message );
			return Task.FromResult( false );
		}

		return Task.FromResult( true );
	}

	#endregion
}
