namespace SolbeTec.Plugins.PackageManager;

/// Package tools that has automatic update options can write the state of those options to documents during load and save,
/// so that package managers can toggle the state of the automatic updates, when storing package updates requests.
public interface IToggleableAutomaticPackageUpdates
{
    /// <summary>
    /// Automatic updates are toggled per source and package pair, so the same name from two sources
    /// has separate settings.
    /// </summary>
    bool AreAutomaticUpdatesEnabled(PackageSource source, PackageName name);
    void EnableAutomaticUpdates(PackageSource source, PackageName name);
    void DisableAutomaticUpdates(PackageSource source, PackageName name);
}
