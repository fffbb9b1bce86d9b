using System.Collections.Generic;

namespace SolbeTec.Plugins.PackageManager;

/// Describes an object that can provide information about which packages should be automatically updated.
public interface IAutomaticPackageUpdateProvider
{
    /// <summary>
    /// Each entry is filtered and resolved by AutomaticPackageUpdater; the order given here has no
    /// effect on which version is chosen.
    /// </summary>
    IReadOnlyList<PackageToUpdateAutomatically> GetAutomaticPackageUpdates();
}
