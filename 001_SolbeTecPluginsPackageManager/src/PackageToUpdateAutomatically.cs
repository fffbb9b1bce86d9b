/*
 * Names a package, the version range it may be updated within, and optionally one source to
 * search; a null Source means all sources.
 */
namespace SolbeTec.Plugins.PackageManager;

using Semver;

public class PackageToUpdateAutomatically
{

    public PackageSource Source { get; init; }
    public PackageName Name { get; }

    public SemVersionRange VersionRange { get; }

    public PackageToUpdateAutomatically(PackageName name, SemVersionRange versionRange)
    {
        Name = name;
        VersionRange = versionRange;
    }
}
