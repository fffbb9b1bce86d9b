using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Semver;
using SolbeTec.IDE;

namespace SolbeTec.Plugins.PackageManager;

public class AutomaticPackageUpdater : IAutomaticPackageUpdater
{
    /// When creating package update requests for automatic updates, if the given package has already been manually
    /// update to a version that is within the version range, we ignore it. This means that packages can only be
    /// updated in this way once to a given package.
    public required bool IgnoreIfAlreadyInstalled { get; init; }
    
    /// If this is true, we match against all versions, including prereleases, otherwise we exclude prereleases. This
    /// higher up should probably exclude all prereleases if it's not the first time restoring loaded packages (See
    /// retry details in Studio). This is just to allow the consumer to choose whether to consider prereleases.
    public bool IncludePreReleases { get; init; }
    
    private IAutomaticPackageUpdateProvider Provider { get; }

    public AutomaticPackageUpdater(IAutomaticPackageUpdateProvider provider)
    {
        Provider = provider;
    }
    
    public async Task<IReadOnlyList<PackageUpdateRequest>> GetAutomaticPackageUpdateRequestsAsync()
    {
        // Packages already being installed, for any version, are skipped so an automatic update
        // never competes with a running install.
        var updates = Provider.GetAutomaticPackageUpdates();
        var requests =
            await Task.WhenAll(updates.Where(update => !PackageIsInstalling(update))
                .Select(CreatePackageUpdateRequest));
        // All lookups run concurrently; requests that came back null, meaning nothing to update,
        // are dropped.
        return requests.OfType<PackageUpdateRequest>().ToList();
    }

    /// Create a package update request given some information about a package to find and update. If a source isn't specified
    /// in the request, we'll try to update with a matching package name from any source, and update whichever source has
    /// the highest version in range.
    private async Task<PackageUpdateRequest?> CreatePackageUpdateRequest(PackageToUpdateAutomatically autoUpdate)
    {
        if (autoUpdate.Source == null)
        {
            return await CreatePackageUpdateRequestWithNoSource(autoUpdate.Name, autoUpdate.VersionRange);
        }

        return await CreatePackageUpdateRequestWithSource(autoUpdate.Source, autoUpdate.Name, autoUpdate.VersionRange);
    }

    private async Task<PackageUpdateRequest?> CreatePackageUpdateRequestWithNoSource(PackageName name, SemVersionRange versionRange)
    {
        var foundRequests = new List<PackageUpdateRequest>();
        // Every source is checked, and the request with the highest version in range wins.
        foreach (var pkgSource in PackageMan.PackageSources)
        {
            var pkg = (await PackageMan.GetPackagesFromSource(pkgSource)).FirstOrDefault(package => package.PackageName.ScopedName == name.ScopedName);
            if (pkg != null)
            {
                var installedPackageInSource = PackageMan.GetInstalledPackage(pkgSource, pkg.PackageName);
                if (IgnoreIfAlreadyInstalled && installedPackageInSource != null)
                {
                    // With IgnoreIfAlreadyInstalled, an install in any one source cancels the
                    // update for all sources, not just that source.
                    return null;
                }

                var request = await CreatePackageUpdateRequestFromFoundPackage(pkgSource, pkg, versionRange, installedPackageInSource);
                if (request != null)
                {
                    foundRequests.Add(request);
                }
            }
        }

        // Returns null when no source produced a request.
        return foundRequests.MaxBy(req => req.Version, SemVersion.PrecedenceComparer);
    }

    private async Task<PackageUpdateRequest?> CreatePackageUpdateRequestWithSource(PackageSource source, PackageName name, SemVersionRange versionRange)
    {
        var foundPackage = (await PackageMan.GetPackagesFromSource(source)).FirstOrDefault(package => package.PackageName.ScopedName == name.ScopedName);
        if (foundPackage == null)
        {
            return null;
        }
        
        var installedPackageInSource = PackageMan.GetInstalledPackage(source, foundPackage.PackageName);
        if (IgnoreIfAlreadyInstalled && installedPackageInSource != null)
        {
            return null;
        }

        return await CreatePackageUpdateRequestFromFoundPackage(source, foundPackage, versionRange, installedPackageInSource);
    }

    private async Task<PackageUpdateRequest?> CreatePackageUpdateRequestFromFoundPackage(PackageSource source, PackageInfo foundPackage, SemVersionRange versionRange, InstalledPackage? installedPackage)
    {
        var versions = await PackageMan.GetPackageVersionsFromSource(source, foundPackage);

        var matchingVersions = versions.AsEnumerable();

        // Prereleases are removed before the range check, so a range can only match them when
        // IncludePreReleases is set.
        if (!IncludePreReleases)
        {
            matchingVersions = matchingVersions.Where(version => !version.IsPrerelease);
        }

        // Picks the highest precedence version in range; for example, with 1.2.0, 1.4.0 and 2.0.0
        // against range [1.0, 2.0), 1.4.0 is chosen.
        var versionToUpdateTo = matchingVersions.Where(versionRange.Contains).MaxBy(version => version, SemVersion.PrecedenceComparer);
        if (versionToUpdateTo == null)
        {
            return null;
        }

        // No request is made when the installed version is equal or newer, so an update never
        // downgrades.
        if (installedPackage != null && installedPackage.Version.ComparePrecedenceTo(versionToUpdateTo) >= 0)
        {
            return null;
        }
        
        return new PackageUpdateRequest(source, foundPackage.PackageName, versionToUpdateTo);
    }

    private static bool PackageIsInstalling(PackageToUpdateAutomatically update)
    {
        return AvailablePackageChecker.PackageIsInstalling(update.Name.ScopedName, SemVersionRange.All);
    }
}
