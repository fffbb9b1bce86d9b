using Semver;

namespace SolbeTec.Plugins.PackageManager;

/// A single, complete, description of a request to remove and replace a Package.
public class PackageUpdateRequest
{
    /// <summary>
    /// The source, name and exact version are all fixed at construction, so a request cannot be
    /// retargeted after it is queued.
    /// </summary>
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
