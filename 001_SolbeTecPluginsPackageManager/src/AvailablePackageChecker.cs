/*
 * Answers whether a named package within a version range is queued for install, currently
 * installing, or already installed, by reading the static PackageMan state. Both public checks
 * parse the name first and return false if parsing fails or yields null, so a malformed name never
 * throws here.
 */
using Semver;
using SolbeTec.Packages;

namespace SolbeTec.Plugins.PackageManager;

public class AvailablePackageChecker : IAvailablePackageChecker
{
    public bool PackageIsInstalling(string packageName, SemVersionRange versionRange)
    {
        if (!PackageName.TryParse(packageName, out var packageNameInstance) || packageNameInstance == null)
        {
            return false;
        }
        
        // The queue is checked first; the in-progress request is looked at only when no queued
        // request matches, because || short-circuits.
        return InstallQueueContainsPackage(packageNameInstance, versionRange) || PackageIsActivelyInstalling(packageNameInstance, versionRange);
    }

    private bool InstallQueueContainsPackage(PackageName packageName, SemVersionRange versionRange)
    {
        var requests = PackageMan.GetPackageUpdateRequests();
        // Matching is on ScopedName only; the version filter follows on the next line.
        var exactPackageRequests = requests.Where(req => req.Name.ScopedName == packageName.ScopedName);

        return exactPackageRequests.Any(req => versionRange.Contains(req.Version));
    }

    private bool PackageIsActivelyInstalling(PackageName packageName, SemVersionRange versionRange)
    {
        // With no request in progress, nothing can be actively installing.
        if (PackageMan.UpdatingPackageRequest == null)
        {
            return false;
        }

        return PackageMan.UpdatingPackageRequest.Name.ScopedName == packageName.ScopedName &&
               versionRange.Contains(PackageMan.UpdatingPackageRequest.Version);
    }

    public bool PackageIsInstalled(string packageName, SemVersionRange versionRange)
    {
        if (!PackageName.TryParse(packageName, out var packageNameInstance) || packageNameInstance == null)
        {
            return false;
        }

        // Returns true at the first source that reports the package installed; with no sources,
        // the loop is skipped and the result is false.
        foreach (var packageSource in PackageMan.PackageSources)
        {
            var installedPackage = PackageMan.GetInstalledPackage(packageSource, packageNameInstance);
            if (installedPackage != null) return true;
        }

        return false;
    }
}
