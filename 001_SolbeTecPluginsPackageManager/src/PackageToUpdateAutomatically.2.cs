using Semver;

namespace SolbeTec.Plugins.PackageManager;

/// Describes a simple request to automatically update a Package. This description matches Packages as
/// much as possible to give them more longevity in case the thing requesting the udate is no longer being maintained.
/// Once this update request has been given to PackageMan, it will figure out which source to use to do this, and which
/// version to update to. It is guaranteed to be the "best" version in the range the user has set it to be in from all package
/// sources.
public class PackageToUpdateAutomatically
{
    /// A specific source to update. If null, we'll just use all sources. Most of the time this should be null, since
    /// setting this to something specific is a super unlikely use case.
    public PackageSource? Source { get; init; } = null;
    
    /// The name of the package to update. We match packages in a request by name only rather than including versions.
    /// This allows the packages to outlast the thing requesting these updates if that thing is no longer maintained.
    public PackageName Name { get; }
    
    /// The ranges of versions the user wants to update to. This can be anything from an exact version to everything
    /// all the way up the semantic versioning tree. Like the name, this is to allow version updates to outlast whatever
    /// thing requested the update if that thing is no longer maintained.
    public SemVersionRange VersionRange { get; }

    /// <summary>
    /// Source is left null unless set through its initialiser, which means all sources are
    /// searched.
    /// </summary>
    public PackageToUpdateAutomatically(PackageName name, SemVersionRange versionRange)
    {
        Name = name;
        VersionRange = versionRange;
    }
}
