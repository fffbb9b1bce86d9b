/*
 * Read-only target for one install: the source, the package name, and the exact version to
 * install.
 */
namespace SolbeTec.Plugins.PackageManager;

using Semver;

public class PackageUpdateRequest
{
    public PackageSource Source { get; }
    public PackageName Name { get; }
    public SemVersion Version { get; }

    public PackageUpdateRequest(PackageSource source, PackageName name, SemVersion version)
    {
        Source = source;
        Name = name;
        Version = version;
    }
}
