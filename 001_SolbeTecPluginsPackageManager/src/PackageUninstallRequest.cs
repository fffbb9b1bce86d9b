/*
 * Read-only description of one uninstall: the source, the installed package to remove, and whether
 * its dependencies go too.
 */
namespace SolbeTec.Plugins.PackageManager;

using Semver;

public class PackageUninstallRequest
{
    public PackageSource Source { get; }
    public InstalledPackage Package { get; }
    public bool RemoveDependencies { get; }

    public PackageUninstallRequest(PackageSource source, InstalledPackage package, bool removeDependencies)
    {
        Source = source;
        Package = package;
        RemoveDependencies = removeDependencies;
    }
}
