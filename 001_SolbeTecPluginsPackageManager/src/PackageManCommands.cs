/*
 * Exposes two package-manager values to scripting through PluginFunction-tagged methods: the
 * package install directory and the installed root packages of a given directory. Both read the
 * static PackageMan state, and the module's own lifecycle members do nothing.
 */
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec;

namespace SolbeTec.Plugins.PackageManager;

#region IDE Commands for PackageMan, accessible from scripting
[Module( "PackageManCommands", "" )]
public class PackageManCommands : IProvideIDE
{
	[PluginFunction( "yy_get_package_install_dir", "get_package_install_dir" )]
	public string GetInstallDir()
	{
		return PackageMan.InstallDir;
	}
	
	[PluginFunction( "yy_get_package_roots", "get_package_roots" )]
	public Dictionary<string, string> GetInstalledRootPackages( string installDir )
	{
		//the packageHandler might not exist yet since the package manager window might not be open
		return PackageMan.PackageHandler == null ? new Dictionary<string, string>() : PackageMan.PackageHandler.GetInstalledPackageDependencyTreeRoots( installDir );
	}
	
	public void Dispose() { }
	public void Initialise( ModulePackage _ide ) { }
	/// <summary>
	/// Package has only a getter and is never assigned in this class, so it stays at its default
	/// value.
	/// </summary>
	public ModulePackage Package { get; }
}
#endregion
