/*
 * Produces update requests for packages that are set to update automatically.
 */
namespace SolbeTec.Plugins.PackageManager;

using System.Collections.Generic;
using System.Threading.Tasks;


public interface IAutomaticPackageUpdater
{
    Task<IReadOnlyList<PackageUpdateRequest>> GetAutomaticPackageUpdateRequestsAsync();
}
