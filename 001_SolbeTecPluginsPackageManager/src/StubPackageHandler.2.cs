/*
 * Implements IPackageHandler without doing any work: each member writes a debug log line naming
 * itself and returns an empty, null or failure value, and the Task-returning members hand back
 * tasks that are already completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Semver;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

/// <summary>
/// Always returns failure states for requests made to it.
/// </summary>
public class StubPackageHandler : IPackageHandler
{
    public string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName)
    {
        // Because each member logs at debug level before returning, any call that reaches the stub
        // shows up in the log.
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetInstalledPackageJsonFile");

        return string.Empty;
    }

    public IReadOnlyList<GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir, List<string> packageNames)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetInstalledPackageDependencies");

        // Each call returns a new empty collection, so a caller can change the list or dictionary
        // without affecting later calls.
        return new List<GetInstalledDependencyResult>();
    }

    /// <returns>Dictionary of Dependency name to Package name</returns>
    public Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetInstalledPackageDependencyTreeRoots");

        return new Dictionary<string, string>();
    }

    public Task<IReadOnlyList<PackageInfo>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetAvailablePackages");

        // Task.FromResult gives a completed task, so code that awaits it continues straight away
        // with an empty package list.
        return Task.FromResult<IReadOnlyList<PackageInfo>>(new List<PackageInfo>());
    }

    public Task<IReadOnlyList<SemVersion>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetPackageVersions");

        return Task.FromResult<IReadOnlyList<SemVersion>>(new List<SemVersion>());
    }

    public Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetPackageVersionsInfo");
        
        return Task.FromResult(string.Empty);
    }

    public int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir, bool removeDependencies)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - InvokeGMPMRunUninstallProcess");

        // -1 is the stub's only uninstall result; no process is started.
        return -1;
    }

    public Task<PackageInfo> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - GetPackageInfo");

        // The completed task carries null even though the declared result is PackageInfo, so code
        // that awaits it receives null.
        return Task.FromResult<PackageInfo>(null);
    }

    public Task<PackageInstallResult> InstallPackage(PackageName _packageName, SemVersion _packageVersion, string _packagesInstallDir, string _packageRemote, string _username, string _password)
    {
        Log.WriteLine(eLog.debug, "StubPackageHandler - InstallPackage");

        // Installs always fail with InternalException and an empty message, the same result
        // PackageUpdateConsumer builds when an install task faults.
        return Task.FromResult(PackageInstallResult.Failure(PackageInstallFailReason.InternalException, string.Empty));
    }
}
