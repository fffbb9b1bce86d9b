using CorePlugins.ErrorHandling;

namespace SolbeTec.Plugins.PackageManager;

public static partial class PluginPackageInstaller
{
    /// <summary>
    /// Makes the plugin bundle of a copied package known to the IDE (its metadata read, the signature checked), so
    /// that it can be loaded at the next start; a bundle that fails the check is reported and stays unknown.
    /// </summary>
    private static void LoadPluginMetadata(string pluginFile)
    {
        CorePlugins.CorePlugins.LoadBundleFromMetadata(pluginFile, true).HandleError(CorePlugins.CorePlugins.ErrorQueue.Enqueue);
    }
}
