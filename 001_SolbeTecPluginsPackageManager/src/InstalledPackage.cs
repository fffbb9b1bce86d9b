/*
 * Represents a package read from a file on disk, adding its file path and an uninstallable flag to
 * PackageInfo. LoadFromDisk returns null when the file is missing or deserialises to null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public class InstalledPackage : PackageInfo
{
    public bool IsUninstallable { get; set; } = true;

    /// <summary>
    /// Only LoadFromDisk sets this, after deserialisation; the constructor leaves it unset.
    /// </summary>
    public string Path { get; private set; }
    
    /// <summary>
    /// Protected, so outside code gets instances through JSON deserialisation in LoadFromDisk
    /// rather than by direct construction.
    /// </summary>
    [JsonConstructor]
    protected InstalledPackage(
        PackageName packageName,
        Semver.SemVersion version,
        string description,
        IReadOnlyList<string>? files,
        string license,
        GmPackageConfig gmPackageConfig) : base(packageName, version, description, files, license, gmPackageConfig)
    {
    }

    public static InstalledPackage? LoadFromDisk(string path)
    {
        if (!File.Exists(path))
            return null;
        
        var result = DeserializePackageType<InstalledPackage>(File.ReadAllText(path));
        if (result == null)
            return null;
        
        result.Path = path;
        return result;
    }
}
