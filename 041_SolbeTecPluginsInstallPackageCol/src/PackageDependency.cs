/*
 * Represents a required package as a name plus an acceptable semantic version range, both parsed
 * from one string. TryParse takes the version-or-tag part of the parsed name and turns it into a
 * range. IsSatisfiedBy then checks a known package against both the name and that range.
 */
using System;
using System.Linq;
using Semver;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.InstallPackageCollection;

public record PackageDependency
{
    public PackageDependency(PackageName name, SemVersionRange version)
    {
        Name    = name;
        Version = version;
    }

    public PackageName Name { get; }
    public SemVersionRange Version { get; }

    public static PackageDependency Parse(string value)
    {
        if (!TryParse(value, out var packageDependency))
        {
            throw new Exception($"Invalid package dependency: '{value}'");
        }

        return packageDependency;
    }

    public static bool TryParse(string value, out PackageDependency packageDependency)
    {
        packageDependency = null;

        if (!PackageName.TryParse(value, out var packageName) || packageName == null)
        {
            return false;
        }

        // A name with no version or tag part is rejected rather than treated as matching any
        // version.
        if (string.IsNullOrEmpty(packageName.VersionOrTag))
        {
            return false;
        }

        if (!TryParseRange(packageName.VersionOrTag, out var versionRange))
        {
            return false;
        }

        packageDependency = new PackageDependency(packageName, versionRange);
        return true;
    }

    /// <summary>
    /// A non-empty value that is not a valid range falls back to SemVersionRange.All, so any
    /// version matches; only a null or empty value makes this fail.
    /// </summary>
    private static bool TryParseRange(string value, out SemVersionRange semVersionRange)
    {
        var success = SemVersionRange.TryParse(value, out semVersionRange);
        if (!success && !string.IsNullOrEmpty(value))
        {
            semVersionRange = SemVersionRange.All;
            success = true;
        }

        return success;
    }

    public bool IsSatisfiedBy(PackageInfo package)
    {
        return Name == package.PackageName && package.AvailableVersions.Any(availableVersion => Version.Contains(availableVersion));
    }
}
