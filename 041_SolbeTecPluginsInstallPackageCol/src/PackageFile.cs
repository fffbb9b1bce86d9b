/*
 * Holds the whole startup package list, read from a parsed record whose Packages property is an
 * array. TryFromGmRecord returns null when that property is missing or is not an array. Otherwise,
 * elements that are not records or that fail PackageEntry parsing come out as null and are dropped
 * by OfType, so the list holds only valid entries and may be empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCJsonTree;
using GMSCLibrary23;

namespace SolbeTec.Plugins.InstallPackageCollection;

[DataContract]
public class PackageFile
{
    public PackageFile(IReadOnlyList<PackageEntry> packages)
    {
        Packages = packages;
    }

    public const string DollarTag = "$PackageFile";
    public const int GMSCVersion = 1;
    [GMSCTypeTag] string resourceType { get; }
    private const string PackagesPropertyValue = "Packages";
    public IReadOnlyList<PackageEntry> Packages { get; }

    public static PackageFile TryFromGmRecord(GMRecord record)
    {
        if (!record.TryFindValueOf(PackagesPropertyValue, out var entryNodes))
        {
            return null;
        }

        if (entryNodes is not GMArray entryArray)
        {
            return null;
        }

        return new PackageFile(
            entryArray.Select(entry =>
            {
                if (entry is not GMRecord record)
                {
                    return null;
                }

                return PackageEntry.TryFromGmRecord(record);
            }).OfType<PackageEntry>().ToList()
        );
    }
}
