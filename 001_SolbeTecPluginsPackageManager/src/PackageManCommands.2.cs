/*
 * Lets the plugin function layer read the package install directory and the root packages of the
 * installed dependency tree, both taken from the static PackageMan. The IDisposable and
 * IProvideIDE members do no work.
 */
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.PackageManager
{
    [Module("PackageManCommands", "")]
    public class PackageManCommands : IProvideIDE, IDisposable, IShortcutContext
    {
        [PluginFunction("yy_get_package_install_dir", "get_package_install_dir")]
        public string GetInstallDir()
        {
            return PackageMan.InstallDir;
        }

        [PluginFunction("yy_get_package_roots", "get_package_roots")]
        public Dictionary<string, string> GetInstalledRootPackages(string installDir)
        {
            // With no package handler set up, callers get an empty dictionary rather than a null
            // reference error.
            if (PackageMan.PackageHandler == null)
            {
                return new Dictionary<string, string>();
            }

            return PackageMan.PackageHandler.GetInstalledPackageDependencyTreeRoots(installDir);

        }
        
        #region IDisposable Support
        public void Dispose()
        {
        }
        #endregion
        #region IProvideIDE

        public ModulePackage Package { get; }

        public void Initialise(ModulePackage _ide)
        {
            return;
        }
        #endregion
    }
}
