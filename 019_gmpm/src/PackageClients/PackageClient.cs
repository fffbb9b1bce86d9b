/*
 * Declares the abstract contract a package client must fill in: publishing to and unpublishing
 * from a registry, installing and uninstalling under an install path, querying a registry for
 * packages and versions, reading what is already installed, and writing a project package file. No
 * state or call order is set here, so each subclass decides both.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace gmpm.PackageClients
{
    abstract class PackageClient
    {
        /// <summary>
        /// Receives the raw argument array; what the returned strings hold is left to each
        /// implementation.
        /// </summary>
        abstract internal List<string> ParseCommandLineOptions(string[] args);
        abstract internal Task<int> Publish(string packageOrListFile, string registry, string username, string password);
        /// <summary>
        /// The nullable force lets an implementation tell an omitted flag from an explicit false.
        /// </summary>
        abstract internal Task<int> Unpublish(string packageOrListFile, string registry, string versionOrTag, string username, string password, bool? force);
        /// <summary>
        /// gmToken, deviceId and email default to null so callers may omit them; the registry query
        /// methods take the same optional trio.
        /// </summary>
        abstract internal Task<int> Install(string packageFile, string installPath, string registry, string username, string password, string gmToken = null, string deviceId = null, string email = null);
        /// <summary>
        /// Synchronous, unlike Install, and returns its int directly.
        /// </summary>
        abstract internal int Uninstall(string packageFile, string installPath, bool removeDependencies);
        abstract internal Task<Dictionary<string, string>> GetAllAvailablePackages(string registryUrl, string registryPackagesUrlPath, string username, string password, string gmToken = null, string deviceId = null, string email = null);
        abstract internal Task<string> GetPackageInfo(string registryUrl, string packageName, string version, string username, string password, string gmToken = null, string deviceId = null, string email = null);
        abstract internal Task<string> GetPackageVersionsInfo(string registryUrl, string packageName, string username, string password, string gmToken = null, string deviceId = null, string email = null);
        abstract internal Task<List<string>> GetAllPackageVersions(string registryUrl, string scopedPackageName, string username, string password, string gmToken = null, string deviceId = null, string email = null);
        abstract internal string GetInstalledPackageJsonFile(string installRoot, string scopedPackageName);
        abstract internal string GetInstalledPackageVersion(string installRoot, string scopedPackageName);
        abstract internal List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion);
        /// <summary>
        /// Whole-install-root counterpart of the previous method, mapping each installed package
        /// and version to its dependency list.
        /// </summary>
        abstract internal Dictionary<PackageAndVersion, List<PackageAndVersion>> GetAllInstalledPackageDependencies(string installRoot);
        abstract internal string CreateProjectPackageFile(Dictionary<string, string> packageNamesToVersion, string projectName);
        abstract internal int Shutdown();
    }
}
