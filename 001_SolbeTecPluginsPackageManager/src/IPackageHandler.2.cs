/*
 * Defines the backend the package manager calls to read what is installed under an install
 * directory, query a remote for packages, versions and package info with a username and password,
 * and install or uninstall packages. StubPackageHandler implements it by returning empty or
 * failure values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Semver;

namespace SolbeTec.Plugins.PackageManager;

public interface IPackageHandler
{
    string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName);
    
    IReadOnlyList<GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir, List<string> packageNames);

    /// <returns>Dictionary of Dependency name to Package name</returns>
    Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir);

    Task<IReadOnlyList<PackageInfo>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password);

    Task<IReadOnlyList<SemVersion>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password);
    
    Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password);

    /// <summary>
    /// Unlike the remote queries, this one is synchronous and reports its outcome as an integer
    /// code; the stub returns -1.
    /// </summary>
    int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir, bool removeDependencies);
    
    Task<PackageInfo> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password);

    Task<PackageInstallResult> InstallPackage(PackageName _packageName, SemVersion _packageVersion,
        string _packagesInstallDir, string _packageRemote, string _username, string _password);
}
