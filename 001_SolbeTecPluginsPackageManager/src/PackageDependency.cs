/*
 * Names a package that another package depends on, together with the semantic version range an
 * acceptable version must fall in.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace SolbeTec.Plugins.PackageManager;

public class PackageDependency
{
    public PackageName Name { get; init; }
    
    public SemVersionRange VersionRange { get; init; }

    public PackageDependency(PackageName name, SemVersionRange versionRange)
    {
        Name = name;
        VersionRange = versionRange;
    }
}
