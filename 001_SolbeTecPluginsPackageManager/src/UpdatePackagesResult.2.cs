/*
 * Pairs an update request with the install result it produced and, when one is given, the package
 * that was installed. Source and Success are read through from the request and the install result.
 */
using Semver;

namespace SolbeTec.Plugins.PackageManager;

public class UpdatePackagesResult
{
    public PackageUpdateRequest Request { get; }
    public PackageInstallResult InstallResult { get; }
    public PackageSource Source => Request.Source;
    /// <summary>
    /// Null unless the constructor is given a package, as in PackageUpdateConsumer's faulted case.
    /// </summary>
    public UpdatedPackage? Package { get; }
    public bool Success => InstallResult.WasSuccess;
    
    public UpdatePackagesResult(PackageUpdateRequest request, PackageInstallResult installResult, UpdatedPackage? package = null)
    {
        Request = request;
        InstallResult = installResult;
        Package = package;
    }
    
    public class UpdatedPackage
    {
        public PackageName Name { get; }
        public SemVersion Version { get; }
        public string Path { get; }

        /// <summary>
        /// Loads from Path on disk on every access; the result is not cached.
        /// </summary>
        public InstalledPackage? InstalledPackage => InstalledPackage.LoadFromDisk(Path);

        public UpdatedPackage(string packageName, string version, string path)
        {
            Name = PackageName.Parse(packageName);
            // OptionalPatch lets a two-part version such as "1.2" parse as 1.2.0; malformed text
            // makes Parse throw.
            Version = SemVersion.Parse(version, SemVersionStyles.OptionalPatch);
            Path = path;
        }

        public UpdatedPackage(PackageName name, SemVersion version, string path)
        {
            Name = name;
            Version = version;
            Path = path;
        }

        /// <summary>
        /// Records only a name and version, with an empty Path.
        /// </summary>
        public static UpdatedPackage LostPackage(PackageName name, SemVersion version)
        {
            return new UpdatedPackage(name, version, string.Empty);
        }
    }
}
