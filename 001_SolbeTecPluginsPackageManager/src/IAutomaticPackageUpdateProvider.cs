/*
 * Supplies the entries that AutomaticPackageUpdater turns into update requests.
 */
namespace SolbeTec.Plugins.PackageManager;

using System.Collections.Generic;

public interface IAutomaticPackageUpdateProvider
{
    IReadOnlyList<PackageToUpdateAutomatically> GetAutomaticPackageUpdates();
}
