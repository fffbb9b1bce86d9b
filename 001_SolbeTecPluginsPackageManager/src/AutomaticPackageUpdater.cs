/*
 * Turns the provider's list of packages to update automatically into concrete update requests.
 * GetAutomaticPackageUpdateRequestsAsync first skips packages that are already being installed. It
 * then builds one request per remaining entry concurrently, searching either the entry's own
 * source or every known source. For each source where the package is found, its versions are
 * narrowed by the entry's range and the prerelease setting. The highest version is kept only if it
 * is newer than the installed one. Entries that yield nothing become null and are dropped from the
 * final list.
 */
using Semver;

namespace SolbeTec.Plugins.PackageManager;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SolbeTec.IDE;

public class AutomaticPackageUpdater : IAutomaticPackageUpdater
{
    /// <summary>
    /// When set, an installed copy of the package at any version suppresses the request.
    /// </summary>
    public bool IgnoreIfAlreadyInstalled { get; init; }
    /// <summary>
    /// When false, prerelease versions are removed before the range is applied.
    /// </summary>
    public bool IncludePreReleases { get; init; }
    private IAutomaticPackageUpdateProvider Provider { get; }
    
    public AutomaticPackageUpdater(IAutomaticPackageUpdateProvider provider)
    {
        Provider = provider;
    }

    public async Task<IReadOnlyList<PackageUpdateRequest>> GetAutomaticPackageUpdateRequestsAsync()
    {
        var updates = Provider
            .GetAutomaticPackageUpdates()
            .AsEnumerable()
            .Where(update => !IDE.AvailablePackageChecker.PackageIsInstalling(update.Name.ScopedName, SemVersionRange.All))
            .Select(CreatePackageUpdateRequest);

        // Requests are built concurrently, and the result array keeps the provider's order.
        var results = await Task.WhenAll(updates);

        // OfType drops the null results of entries that have no usable update.
        return results.OfType<PackageUpdateRequest>().ToList();
    }

    private async Task<PackageUpdateRequest> CreatePackageUpdateRequest(PackageToUpdateAutomatically autoUpdate)
    {
        // A null Source means every known source is searched.
        if (autoUpdate.Source == null)
        {
            return await CreatePackageUpdateRequestWithNoSource(autoUpdate.Name, autoUpdate.VersionRange);
        }
        
        
        return await CreatePackageUpdateRequestWithSource(autoUpdate.Source, autoUpdate.Name, autoUpdate.VersionRange);
    }

    private async Task<PackageUpdateRequest> CreatePackageUpdateRequestWithNoSource(PackageName name, SemVersionRange versionRange)
    {
        var foundRequests = new List<PackageUpdateRequest>();
        foreach (var source in PackageMan.PackageSources)
        {
            var packages = await PackageMan.GetPackagesFromSource(source, true);
            var package = packages.FirstOrDefault(package => package.PackageName.ScopedName == name.ScopedName);

            if (package != null)
            {
                var installedPackage = PackageMan.GetInstalledPackage(source, package.PackageName);
                // Returns null at once, without looking at the remaining sources, when the package
                // is installed from this source.
                if (IgnoreIfAlreadyInstalled && installedPackage != null)
                {
                    return null;
                }
                var request = await CreatePackageUpdateRequestFromFoundPackage(source, package, versionRange, installedPackage);
                if (request != null)
                {
                    foundRequests.Add(request);
                }
            }
        }

        // Picks the highest version found across the sources; returns null when no source produced
        // a request.
        return foundRequests.MaxBy(req => req.Version, SemVersion.PrecedenceComparer);
    }

    private async Task<PackageUpdateRequest> CreatePackageUpdateRequestWithSource(PackageSource source, PackageName name, SemVersionRange versionRange)
    {
        var packages = await PackageMan.GetPackagesFromSource(source, true);
        var package = packages.FirstOrDefault(package => package.PackageName.ScopedName == name.ScopedName);

        if (package == null)
        {
            return null;
        }
        
        var installedPackage = PackageMan.GetInstalledPackage(source, package.PackageName);
        if (IgnoreIfAlreadyInstalled && installedPackage != null)
        {
            return null;
        }
        
        var request = await CreatePackageUpdateRequestFromFoundPackage(source, package, versionRange, installedPackage);
        return request;
    }

    private async Task<PackageUpdateRequest> CreatePackageUpdateRequestFromFoundPackage(
        PackageSource source, PackageInfo foundPackage, SemVersionRange versionRange, InstalledPackage installedPackage)
    {
        var allVersions = await PackageMan.GetPackageVersionsFromSource(source, foundPackage);

        var desiredVersions = allVersions.AsEnumerable();
        if (!IncludePreReleases)
        {
            desiredVersions = desiredVersions.Where(version => !version.IsPrerelease);
        }
        // Example with IncludePreReleases false and a range of 1.x: versions 1.2.0, 1.4.0-beta and
        // 1.3.1 leave 1.2.0 and 1.3.1, so 1.3.1 is chosen.
        var mostRecentMatch = desiredVersions.Where(versionRange.Contains).MaxBy(version => version, SemVersion.PrecedenceComparer);

        if (mostRecentMatch is null)
        {
            return null;
        }
        // Only a strictly newer match gets a request: installed 2.0.0 against a best match of
        // 2.0.0 returns null.
        if(installedPackage is not null && installedPackage.Version.ComparePrecedenceTo(mostRecentMatch) >= 0)
        {
            return null;
        }
        
        return new PackageUpdateRequest(source, foundPackage.PackageName, mostRecentMatch);
    }
}
