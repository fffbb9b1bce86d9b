/*
 * A do-nothing IPackageHandler. Each method writes a debug log line naming itself and returns an
 * empty or failing value, without touching disk or network. The asynchronous methods return
 * already-completed tasks, so callers that await them continue at once.
 */
using Semver;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager
{
	public class StubPackageHandler : IPackageHandler
	{
		public string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetInstalledPackageJsonFile");

			// Returns an empty path, not null.
			return string.Empty;
		}
		
		public IReadOnlyList<GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir,
			List<string> packageNames)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetInstalledPackageDependencies");

			// A new empty list, so the caller sees no installed dependencies.
			return new List<GetInstalledDependencyResult>();
		}
		
		public Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetInstalledPackageDependencyTreeRoots");

			return new Dictionary<string, string>();
		}

        public Task<IReadOnlyList<PackageInfo>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password, string _gmToken = null, string _deviceId = null)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetAvailablePackages");

			// The cast is needed because Task.FromResult would otherwise be typed by
			// List<PackageInfo>.
			return Task.FromResult((IReadOnlyList<PackageInfo>)new List<PackageInfo>());
		}

        public Task<IReadOnlyList<SemVersion>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password, string _gmToken = null, string _deviceId = null)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetPackageVersions");

			return Task.FromResult((IReadOnlyList<SemVersion>)new List<SemVersion>());
		}
		
		public Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password, string _gmToken = null, string _deviceId = null)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetPackageVersionsInfo");

			return Task.FromResult(string.Empty);
		}
		
		public int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir,
		                                  bool removeDependencies)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - InvokeGMPMRunUninstallProcess");

			// Reports -1 without running any uninstall process.
			return -1;
		}

        public Task<PackageInfo> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password, string _gmToken = null, string _deviceId = null)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - GetPackageInfo");

			// A completed task whose PackageInfo is null.
			return Task.FromResult((PackageInfo)null);
		}
		
        public Task<PackageInstallResult> InstallPackage(PackageName _packageName, SemVersion _packageVersion,
            string _packagesInstallDir, string _packageRemote,
            string _username, string _password,
            string _gmToken = null,
			string _deviceId = null)
		{
			Log.WriteLine(eLog.Debug, "StubPackageHandler - InstallPackage");

			// The same failure value that PackageUpdateConsumer builds for a faulted install, so
			// an install through this handler always reports failure.
			return Task.FromResult(PackageInstallResult.Failure(PackageInstallFailReason.InternalException, "", 0));
		}
	}
}
