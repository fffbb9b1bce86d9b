/*
 * Declares a switch for automatic updates, keyed by package source and package name, that callers
 * can query, enable or disable.
 */
namespace SolbeTec.Plugins.PackageManager;

public interface IToggleableAutomaticPackageUpdates
{
    bool AreAutomaticUpdatesEnabled(PackageSource source, PackageName name);
    void EnableAutomaticUpdates(PackageSource source, PackageName name);
    void DisableAutomaticUpdates(PackageSource source, PackageName name);
}
