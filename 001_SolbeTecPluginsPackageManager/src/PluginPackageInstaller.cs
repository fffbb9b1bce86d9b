/*
 * Keeps the IDE's Plugins folder and the user's plugin load collection in step with installed
 * packages that contain .gmplugin files. Initialize hooks OnPackageUpdated to package updates and
 * OnUninstallPackageBegin to the start of an uninstall. On update, each dependency and then the
 * package itself is removed from the load collection, copied into Plugins/<scope>-<name> and has
 * its metadata loaded. A plugin that is currently loaded is not copied; its install is deferred
 * through PluginManager and the user is asked to restart. On uninstall, the plugin folder is
 * deleted, or marked for deletion when the plugin is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CorePlugins;
using static CorePlugins.CorePlugins;
using static SolbeTec.Plugins.PackageManager.PackageMan;
using CorePlugins.ErrorHandling;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.Loading;
using SolbeTec.Core.Utils;
using Log = SolbeTec.Core.Utils.Log;

namespace SolbeTec.Plugins.PackageManager;

#region PluginPackageInstaller - handles deferred plugin removal
public static partial class PluginPackageInstaller
{
    /// <summary>
    /// Neither handler runs until this is called.
    /// </summary>
    public static void Initialize()
    {
        OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdated);
        PackageMan.OnUninstallPackageBegin.DoEveryTime( OnUninstallPackageBegin );
    }
    
    /// <summary>
    /// Returns false when the plugin folder does not exist, when it holds no .gmplugin file, or
    /// when loading fails. In that last case the failure is logged and queued on ErrorQueue.
    /// </summary>
    public static bool TryGetBundleFromPackageName( PackageName packageName, out GmBundle _bundle )
    {
        _bundle = null;
        string pluginInstallFolder = GetPluginInstallFolder( packageName );
        if ( !Directory.Exists( pluginInstallFolder ) )
            return false;

        // The search here is recursive, unlike GetPluginFilesInInstallFolder, and only the first
        // file enumerated is used.
        string pluginMetadata = Directory.EnumerateFiles( pluginInstallFolder, "*.gmplugin", SearchOption.AllDirectories ).FirstOrDefault();
        if ( string.IsNullOrEmpty( pluginMetadata ) )
            return false;

        _bundle = LoadBundleFromMetadata( pluginMetadata, true )
        	.Match( 
        		plugin => plugin, 
		        failure => 
		        {
			        Log.WriteLine( eLog.Error, $"Error while trying to load a plugin from file {pluginMetadata} " +
			                                       $"matching package name {packageName.ScopedName}" );
			        ErrorQueue.Enqueue( failure );
			        return null;
		        } );

        return _bundle != null;
    }
    
    public static void OnPackageUpdated( UpdatePackagesResult updateResult )
    {
	    // Failed updates, and results without a package or an installed package, are ignored.
	    if ( !updateResult.Success || updateResult.Package == null )
		    return;
	    
		InstalledPackage installedPackage = updateResult.Package.InstalledPackage;
		if ( installedPackage == null )
			return;
		
	    if ( installedPackage.HasDependencies )
	    {
		    // Dependencies are handled before the package itself. A dependency without .gmplugin
		    // files in its package is only removed from the load collection and is not copied.
		    foreach ( InstalledPackage dependency in GetInstalledPackageDependencies( updateResult.Source, installedPackage ) )
		    {
			    string dependencyInstallFolder = GetPluginInstallFolder( dependency.PackageName );
			    // Removal reads the metadata still in the plugin folder, that of the old version,
			    // before the copy replaces it.
			    GetPluginFilesInInstallFolder( dependencyInstallFolder ).ForEach( file => RemovePluginFromUserLoadCollection( file ) );
			    if ( FindPluginFilesInPackage( dependency ).Count != 0 )
			    {
				    if ( CopyInstalledPackageToPluginDirectory( updateResult.Source, dependency ) )
					    GetPluginFilesInInstallFolder( dependencyInstallFolder ).ForEach( LoadPluginMetadata );
			    }
		    }
	    }

		string newPluginInstallDir = GetPluginInstallFolder( installedPackage.PackageName );
		GetPluginFilesInInstallFolder( newPluginInstallDir ).ForEach( file => RemovePluginFromUserLoadCollection( file ) );
		// The package itself is copied without first checking it for plugin files. Copy returns
		// false when the plugin is loaded, so metadata is loaded only after an actual copy.
		if ( CopyInstalledPackageToPluginDirectory( updateResult.Source, installedPackage ) )
			GetPluginFilesInInstallFolder( newPluginInstallDir ).ForEach( LoadPluginMetadata );
		
		// When the plugin is still loaded and its install was deferred, a load-collection entry is
		// added back with the bundle's name and author and the newly installed version, and a
		// restart prompt is shown.
		if ( IsLoadedPlugin( installedPackage.PackageName ) && PluginManager.IsPluginInstallDeferred( installedPackage.PackageName.ScopedName ) )
		{
			// Update the load collection for the package itself
			if ( TryGetBundleFromPackageName( installedPackage.PackageName, out var gmBundle ) )
			{
				if ( gmBundle != null )
				{
					var pluginToLoad = PluginToLoad.FromBundle( gmBundle );
					PluginSelector.PluginSelectorModule.AddItemToLoadCollection( new PluginToLoad( pluginToLoad.Name, pluginToLoad.Author, installedPackage.Version ) );
				}
			}

			ConfirmDialog.ShowDialog( "MessageDialog", _ => { }, "Plugin_RestartPrompt" );
		}
    }
    
    /// <summary>
    /// A null package gives an empty list; otherwise PackageFileLocator lists the package's own
    /// .gmplugin files, not those in the Plugins copy.
    /// </summary>
    private static IReadOnlyList<string> FindPluginFilesInPackage( InstalledPackage package )
    {
        if ( package == null )
            return new List<string>();

        var filePaths = PackageFileLocator.GetFilesWithExtension( package, ".gmplugin" );
        return filePaths;
    }
    
    /// <summary>
    /// Returns true only when the files were copied. For a loaded plugin it records the folder pair
    /// for a deferred install and returns false without touching disk. If the source install path
    /// is missing, the plugin folder has already been emptied and recreated by then. Example path:
    /// InstallDir "/u/gmpm", subdirectory "tools" and destination "lib" give "/u/gmpm/tools/lib".
    /// </summary>
    private static bool CopyInstalledPackageToPluginDirectory( PackageSource source, InstalledPackage package )
    {
	    string pluginInstallFolder = GetPluginInstallFolder( package.PackageName );
	    string installPath = Path.Join( InstallDir, source.InstallSubdirectory, package.GmPackageConfig.Destination );
	    
	    if ( IsLoadedPlugin( package.PackageName ) )
	    {
		    PluginManager.MarkPluginForDeferredInstall( pluginInstallFolder, installPath );
		    return false;
	    }

	    if ( Directory.Exists( pluginInstallFolder ) )
	    {
		    try
		    {
			    Directory.Delete( pluginInstallFolder, true );
		    }
		    catch ( Exception ex )
		    {
			    Log.WriteLine( eLog.Error, "Exception deleting plugin directory " + pluginInstallFolder + " - " + ex.Message );
			    // If the old folder cannot be deleted, nothing is copied and the existing files
			    // are left as they are.
			    return false;
		    }
	    }
	    Directory.CreateDirectory( pluginInstallFolder );

	    if ( !Directory.Exists( installPath ) )
	    {
		    Log.WriteLine( eLog.Error, "Error copying plugin package install directory " + installPath + " - directory does not exist" );
		    return false;
	    }
		FileAPIPath.CopyDirectory( installPath, pluginInstallFolder, true );
		
		return true;
    }

    /// <summary>
    /// Only the top level of the folder is searched, and a missing folder gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> GetPluginFilesInInstallFolder( string pluginInstallFolder )
    {
	    if ( !Directory.Exists( pluginInstallFolder ) )
		    return new List<string>();

	    return Directory.EnumerateFiles( pluginInstallFolder, "*.gmplugin" ).ToList();
    }

    /// <summary>
    /// Checks the copy in the Plugins folder, not the package install directory.
    /// </summary>
    public static bool IsPackageAPlugin( PackageName packageName )
    {
	    return GetPluginFilesInInstallFolder( GetPluginInstallFolder( packageName ) ).Count > 0;
    }
    
    private static string GetPluginInstallFolder( PackageName packageName )
    {
	    string pluginDirectoryName = PackageNameToPluginDirectoryName( packageName );
	    return Path.Join( Path.Combine( Core.Utils.MacroExpansion.Expand( "${system_directory}" ), "Plugins" ), pluginDirectoryName );
    }

    private static string PackageNameToPluginDirectoryName( PackageName packageName )
    {
	    return  packageName.Scope + "-" + packageName.UnscopedName;
    }
    
    /// <summary>
    /// Loads the bundle from the metadata file to build the PluginToLoad entry to remove. On load
    /// failure it logs, queues the failure on ErrorQueue and returns false.
    /// </summary>
    private static bool RemovePluginFromUserLoadCollection( string pluginFile )
    {
	    return LoadBundleFromMetadata( pluginFile, true ).Match<bool>( bundle =>
	    {
		    var pluginToRemove = PluginToLoad.FromBundle( bundle );
		    PluginSelector.PluginSelectorModule.RemoveItemFromLoadCollection( pluginToRemove );
		    return true;
	    }, failure =>
	    {
		    Log.WriteLine( eLog.Error, "Failed to load plugin from " + pluginFile + " while removing from load collection" );
		    ErrorQueue.Enqueue( failure );
		    return false;
	    } );
    }
    
    private static bool IsLoadedPlugin( PackageName packageName )
    {
	    bool isLoadedPlugin = false;
	    // True only when a bundle loads from the plugin folder, that folder has a top-level
	    // .gmplugin and PluginManager.LoadedBundles contains the bundle.
	    if ( TryGetBundleFromPackageName( packageName, out GmBundle _bundle ) && IsPackageAPlugin( packageName ) )
	    {
		    isLoadedPlugin = PluginManager.LoadedBundles.Contains( _bundle );
	    }

	    return isLoadedPlugin;
    }
    
	/// <summary>
	/// Returns false only when a load-collection removal fails, and that happens before any
	/// deletion. Packages without plugin files return true at once.
	/// </summary>
	public static bool OnUninstallPackageBegin( PackageSource source, InstalledPackage installedPackage ) 
	{
		if ( FindPluginFilesInPackage( installedPackage ).Count == 0 )
			return true;
		
		string installFolder = GetPluginInstallFolder( installedPackage.PackageName );
		
		foreach( var pluginFile in GetPluginFilesInInstallFolder( installFolder ) )
		{
			// Stops at the first failure, and any files already removed stay out of the load
			// collection.
			if ( !RemovePluginFromUserLoadCollection( pluginFile ) )
				return false;
		}

		// Checked after the load-collection removal, using the files still in the folder.
		bool isLoadedPlugin = IsLoadedPlugin( installedPackage.PackageName );

		// If the package is still loaded, mark it for deletion when the IDE restarts
		if ( isLoadedPlugin )
		{
			PluginManager.MarkPluginForDeferredDelete( installFolder );
			ConfirmDialog.ShowDialog( "MessageDialog", _ => { }, "Plugin_RestartPrompt" );
		}
		else
		{
	        try
	        {
		        Directory.Delete( installFolder, true );
	        }
	        catch ( Exception ex )
	        {
		        // Delete errors are only logged, and the uninstall continues to the dependencies.
		        Log.WriteLine( eLog.Error, "Exception deleting plugin directory " + installFolder + " - " + ex.Message );
	        }
		}
		
		if ( !installedPackage.HasDependencies )
			return true;

		// Dependencies already queued for their own uninstall are skipped here and left to their
		// own call.
		var alreadyQueued = PackageMan.QueuedUninstallScopedNames();
		foreach ( var dependency in GetInstalledPackageDependencies( source, installedPackage ).Where( dependency => !alreadyQueued.Contains( dependency.PackageName.ScopedName ) ) )
		{
			if ( FindPluginFilesInPackage( dependency ).Count == 0 )
				continue;
			
			string dependencyInstallFolder = GetPluginInstallFolder( dependency.PackageName );

			// Dependencies follow the parent's loaded state, not their own. If the parent is
			// loaded they are marked for deferred deletion; otherwise each folder is refreshed
			// from the package, its metadata is loaded, and the folder is then deleted.
			if ( isLoadedPlugin )
			{
				PluginManager.MarkPluginForDeferredDelete( dependencyInstallFolder );
			}
			else
			{
				CopyInstalledPackageToPluginDirectory( source, dependency);
				GetPluginFilesInInstallFolder( dependencyInstallFolder ).ForEach( LoadPluginMetadata );

				try
				{
					Directory.Delete( dependencyInstallFolder, true );
				}
				catch ( Exception ex )
				{
					Log.WriteLine( eLog.Error, "Exception deleting plugin directory " + dependencyInstallFolder + " - " + ex.Message );
				}
			}
		}
		
		return true;
	}
}
#endregion
