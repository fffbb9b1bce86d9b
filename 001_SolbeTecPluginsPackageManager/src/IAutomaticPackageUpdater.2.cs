using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.PackageManager;

/// Describes an object that can provide package tools with the information they need to perform automatic updates. The
/// interface has been very simply imposed here, because I don't really want to formalize it until there's another package
/// tool that needs to do automatic updates.
public interface IAutomaticPackageUpdater
{
    /// <summary>
    /// The returned list holds only packages that actually need an update.
    /// </summary>
    Task<IReadOnlyList<PackageUpdateRequest>> GetAutomaticPackageUpdateRequestsAsync();
}
