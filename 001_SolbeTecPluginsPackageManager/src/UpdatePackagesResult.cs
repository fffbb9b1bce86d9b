/*
 * Pairs an update request with its install outcome and, optionally, the package left on disk.
 */
using Semver;

namespace SolbeTec.Plugins.PackageManager;

public class UpdatePackagesResult
{
    public PackageUpdateRequest Request { get; }
    public PackageSource Source => Request.Source;
    public PackageInstallResult InstallResult { get; }
    public UpdatedPackage Package { get; }
    /// <summary>
    /// Success follows InstallResult even when Package is null.
    /// </summary>
    public bool Success => InstallResult.WasSuccess;
    
    public UpdatePackagesResult(PackageUpdateRequest request, PackageInstallResult installResult, UpdatedPackage package = null)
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
        /// Loads from disk again on every access; nothing is cached.
        /// </summary>
        public InstalledPackage InstalledPackage => PackageManager.InstalledPackage.LoadFromDisk(Path);

        public UpdatedPackage(string packageName, string version, string path)
        {
            Name = PackageName.Parse(packageName);
            Version = SemVersion.Parse(version, (SemVersionStyles)1024);
            Path = path;
        }

        public UpdatedPackage(PackageName name, SemVersion version, string path)
        {
            Name = name;
            Version = version;
            Path = path;
        }

        /// <summary>
        /// Creates an entry with an empty Path, so InstalledPackage would load from an empty path.
        /// </summary>
        public static UpdatedPackage LostPackage(PackageName name, SemVersion version)
        {
            return new UpdatedPackage(name, version, "");
        }
    }
}
