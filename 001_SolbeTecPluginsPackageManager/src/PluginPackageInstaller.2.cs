/*
 * Copies installed packages that contain .gmplugin files into per-package folders under the system
 * Plugins directory, and keeps the user's plugin load collection in step with them. Initialize
 * hooks OnPackageUpdated to update completion and OnUninstallPackageBegin to the start of an
 * uninstall. On update, dependencies that contain plugin files are handled first, then the package
 * itself. Each one has its current plugins removed from the load collection, its folder replaced
 * with a fresh copy of the installed files, and the new metadata loaded. On uninstall, the
 * package's plugins are removed and its folder deleted, then dependencies with plugin files are
 * copied, loaded and deleted.
 */
using CorePlugins;
using CorePlugins.ErrorHandling;
using Semver;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Loading;
using SolbeTec.Plugins.PluginSelector;
using static SolbeTec.Plugins.PackageManager.PackageMan;

namespace SolbeTec.Plugins.PackageManager
{
    public static partial class PluginPackageInstaller
    {

        /// <summary>
        /// Until this runs, package updates and uninstalls leave plugin folders and the load
        /// collection untouched.
        /// </summary>
        public static void Initialize()
        {
            PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageUpdated);
            PackageMan.OnUninstallPackageBegin.DoEveryTime(OnUninstallPackageBegin);
        }

        // packageName here will be formatted as engine-time@1.2.3, including the version tag.
        public static bool TryGetBundleFromPackageName(PackageName packageName, out GmBundle? _bundle)
        {
            // Loads the first .gmplugin file found in the package's plugin folder. A missing
            // folder, no metadata file, or a load failure leaves the bundle null and returns
            // false; a load failure is also logged and queued on ErrorQueue.
            _bundle = null;
            // The folder name is built from the scope and unscoped name only, so the version in
            // packageName does not change which folder is searched.
            string pluginInstallFolder = GetPluginInstallFolder(packageName);
            if (!Directory.Exists(pluginInstallFolder))
            {
                return false;
            }
            // Searches subfolders as well, unlike GetPluginFilesInInstallFolder, which looks only
            // at the top level.
            string? metadata = Directory.EnumerateFiles(pluginInstallFolder, "*.gmplugin", SearchOption.AllDirectories).FirstOrDefault();
            if (string.IsNullOrEmpty(metadata))
            {
                return false;
            }
            _bundle = CorePlugins.CorePlugins.LoadBundleFromMetadata(metadata, true).Match(
                plugin => plugin, 
                failure => {
                    Log.WriteLine(eLog.Error, $"Error while trying to load a plugin from file {metadata} " +
                                                     $"matching package name {packageName.ScopedName}");
                    CorePlugins.CorePlugins.ErrorQueue.Enqueue(failure);
                    return null;
                });
            return _bundle != null;
        }

        public static void OnPackageUpdated(UpdatePackagesResult updateResult)
        {
            // Failed updates and results without a package are ignored.
            if (!updateResult.Success || updateResult.Package == null)
            {
                return;
            }

            var installedPackage = updateResult.Package.InstalledPackage;
            if (installedPackage == null)
            {
                return;
            }

            if (installedPackage.HasDependencies)
            {
                var dependencies = PackageMan.GetInstalledPackageDependencies(updateResult.Source, installedPackage);
                foreach (var dependency in dependencies)
                {
                    var pluginInstallDir = GetPluginInstallFolder(dependency.PackageName);
                    // Plugins are removed from the load collection while their old metadata files
                    // are still on disk, because removal reloads the bundle from each file to
                    // identify it. After the copy, those files would be replaced.
                    GetPluginFilesInInstallFolder(pluginInstallDir).ForEach(file => RemovePluginFromUserLoadCollection(file));
                    // This check looks at the installed package's own files, not the plugin
                    // folder, so a dependency without plugin files is not copied.
                    if (FindPluginFilesInPackage(dependency).Count > 0)
                    {
                        CopyInstalledPackageToPluginDirectory(updateResult.Source, dependency);
                        GetPluginFilesInInstallFolder(pluginInstallDir).ForEach(LoadPluginMetadata);
                    }

                }
            }

            var dir = GetPluginInstallFolder(installedPackage.PackageName);
            GetPluginFilesInInstallFolder(dir).ForEach(file => RemovePluginFromUserLoadCollection(file));
            // The updated package itself is copied whether or not it holds plugin files; if it
            // holds none, the load step below finds nothing to load.
            CopyInstalledPackageToPluginDirectory(updateResult.Source, installedPackage);
            GetPluginFilesInInstallFolder(dir).ForEach(LoadPluginMetadata);

        }
        
        /// <summary>
        /// A null package counts as having no plugin files.
        /// </summary>
        private static IReadOnlyList<string> FindPluginFilesInPackage(InstalledPackage? package)
        {
            if (package == null)
            {
                return new List<string>();
            }
            return PackageFileLocator.GetFilesWithExtension(package, ".gmplugin");
        }
        
        /// <summary>
        /// The old folder is deleted first so that files dropped from the package do not remain. If
        /// the delete fails, the error is logged and the old contents stay. The source is
        /// InstallDir/&lt;InstallSubdirectory&gt;/&lt;Destination&gt;. Because the folder is
        /// created before that source is checked, a missing source leaves an empty plugin folder.
        /// </summary>
        private static void CopyInstalledPackageToPluginDirectory(PackageSource source, InstalledPackage package)
        {
            string pluginInstallDir = GetPluginInstallFolder(package.PackageName);
            if (Directory.Exists(pluginInstallDir))
            {
                try
                {
                    Directory.Delete(pluginInstallDir, true);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(eLog.Error, $"Exception deleting plugin directory {pluginInstallDir} - " + ex.Message);
                    return;
                }
            }

            Directory.CreateDirectory(pluginInstallDir);
            var packageInstallDir = Path.Join(PackageMan.InstallDir, source.InstallSubdirectory, package.GmPackageConfig.Destination);

            if (!Directory.Exists(packageInstallDir))
            {
                Log.WriteLine(eLog.Error, $"Error copying plugin package install directory {packageInstallDir} - directory does not exist");
                return;
            }
            FileAPIPath.CopyDirectory(packageInstallDir, pluginInstallDir, overwrite: true);
        }

        /// <summary>
        /// Top level only; a missing folder yields an empty list.
        /// </summary>
        private static IReadOnlyList<string> GetPluginFilesInInstallFolder(string pluginInstallFolder)
        {
            if (!Directory.Exists(pluginInstallFolder))
            {
                return new List<string>();
            }
            return Directory.EnumerateFiles(pluginInstallFolder, "*.gmplugin").ToList();
        }

        /// <summary>
        /// Checks the plugin folder on disk, so a package counts as a plugin only after its files
        /// have been copied there.
        /// </summary>
        public static bool IsPackageAPlugin(PackageName packageName)
        {
            return GetPluginFilesInInstallFolder(GetPluginInstallFolder(packageName)).Count > 0;
        }

        private static string GetPluginInstallFolder(PackageName packageName)
        {
            var pluginInstallDirectoryName = PackageNameToPluginDirectoryName(packageName);
            return Path.Join(Path.Combine(MacroExpansion.Expand("${system_directory}"), "Plugins"), pluginInstallDirectoryName);
        }

        private static string PackageNameToPluginDirectoryName(PackageName packageName)
        {
            // Entire package scope will go into plugin path name
            return packageName.Scope + "-" + packageName.UnscopedName;
        }

        /// <summary>
        /// Rebuilds the bundle from the metadata file to create the PluginToLoad that is removed. A
        /// load failure is logged, queued on ErrorQueue, and reported as false.
        /// </summary>
        private static bool RemovePluginFromUserLoadCollection(string pluginFile)
        {
            return CorePlugins.CorePlugins.LoadBundleFromMetadata(pluginFile, true)
                .Match(
                    bundle =>
                    {
                        PluginSelectorModule.RemoveItemFromLoadCollection(PluginToLoad.FromBundle(bundle));
                        return true;
                    },
                    failure =>
                    {
                        Log.WriteLine(eLog.Error, "Failed to load plugin from " + pluginFile + " while removing from load collection");
                        CorePlugins.CorePlugins.ErrorQueue.Enqueue(failure);
                        return false;
                    });
        }

        public static bool OnUninstallPackageBegin(PackageSource source, InstalledPackage installedPackage)
        {
            
            // Packages without plugin files let the uninstall go ahead at once.
            if (FindPluginFilesInPackage(installedPackage).Count == 0)
            {
                return true;
            }

            var packagePluginInstallDir = GetPluginInstallFolder(installedPackage.PackageName);
            foreach (var pluginFile in GetPluginFilesInInstallFolder(packagePluginInstallDir))
            {
                bool success = RemovePluginFromUserLoadCollection(pluginFile);
                if (!success)
                {
                    // Returning here leaves the plugin folder in place and skips any remaining
                    // plugin files.
                    return false;
                }
            }

            try
            {
                // A failed delete is logged, and the method still goes on to the dependencies.
                Directory.Delete(packagePluginInstallDir, true);
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, $"Exception deleting plugin directory {packagePluginInstallDir} - " + ex.Message);
            }

            if (!installedPackage.HasDependencies)
            {
                return true;
            }
            
            // Each dependency with plugin files has its folder refreshed from the installed files
            // and its metadata loaded, then the folder is deleted.
            var dependencies = PackageMan.GetInstalledPackageDependencies(source, installedPackage);
            foreach (var dependency in dependencies)
            {
                if (FindPluginFilesInPackage(dependency).Count > 0)
                {
                    CopyInstalledPackageToPluginDirectory(source, dependency);
                    var dependencyInstallDir = GetPluginInstallFolder(dependency.PackageName);
                    GetPluginFilesInInstallFolder(dependencyInstallDir).ForEach(LoadPluginMetadata);
                    try
                    {
                        Directory.Delete(dependencyInstallDir, true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(eLog.Error, $"Exception deleting plugin directory {dependencyInstallDir} - " + ex.Message);
                    }
                }
            }

            return true;
        }

        
    }
}
