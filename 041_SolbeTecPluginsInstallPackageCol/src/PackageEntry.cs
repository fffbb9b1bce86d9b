/*
 * Holds one entry of the startup package list: a package dependency and the set of platforms it
 * applies to. TryFromGmRecord reads both properties from a parsed record as strings. It returns
 * null whenever either property is missing, is not a string or fails to parse, so callers can drop
 * bad entries instead of catching exceptions.
 */
using System;
using System.Runtime.Serialization;
using GMSCJsonLibrary;
using GMSCJsonTree;
using GMSCLibrary23;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.InstallPackageCollection;

[DataContract]
public record PackageEntry
{
    public PackageEntry(PackageDependency package, Platforms platforms)
    {
        Package   = package;
        Platforms = platforms;
    }

    public const string DollarTag = "$PackageEntry";
    public const string PackagePropertyValue = "Package";
    public const string PlatformPropertyValue = "Platforms";
    public const int GMSCVersion = 1;
    [GMSCTypeTag] string resourceType { get; }
    public PackageDependency Package { get; }
    public Platforms Platforms { get; }

    public static PackageEntry TryFromGmRecord(GMRecord record)
    {
        if (!record.TryFindValueOf(PackagePropertyValue, out var packageNameNode))
        {
            return null;
        }

        if (!record.TryFindValueOf(PlatformPropertyValue, out var platformNode))
        {
            return null;
        }

        if (packageNameNode is not GMString packageValue ||
            platformNode is not GMString platformValue)
        {
            return null;
        }

        if (!PackageDependency.TryParse(packageValue, out var package))
        {
            return null;
        }

        if (!TryParsePlatformsFromString(platformValue, out var platforms))
        {
            return null;
        }

        if (package == null || !platforms.HasValue)
        {
            return null;
        }

        return new PackageEntry(package, platforms.Value);
    }

    /// <summary>
    /// Splits on commas, trimming parts and dropping empty ones, and ORs each case-insensitively
    /// parsed value into the flags, so "windows, Linux" gives Windows | Linux (3). An empty string
    /// succeeds with None, and any part that Enum.TryParse rejects fails the whole list and resets
    /// it to None.
    /// </summary>
    private static bool TryParsePlatformsFromString(string platformString, out Platforms? platforms)
    {
        platforms = Platforms.None;
        foreach (var platform in platformString.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!Enum.TryParse<Platforms>(platform, true, out var platformEnumValue))
            {
                platforms = Platforms.None;
                return false;
            }

            platforms |= platformEnumValue;
        }

        return true;
    }
}
