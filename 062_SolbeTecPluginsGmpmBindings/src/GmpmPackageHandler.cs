/*
 * Implements IPackageHandler by forwarding to static GmpmBindings calls and turning their raw
 * strings, dictionaries and JSON into PackageName, SemVersion and PackageInfo values. To install a
 * package, it writes a package file into a per-package temp folder, runs the install through
 * GmpmBindings, deletes the file and converts the exit code into a PackageInstallResult. A static
 * Updating flag, shared by every instance, makes an install requested while another is running
 * fail with InvokeMultiple. A package info lookup falls back from the direct query to the full
 * versions document when the direct query throws.
 */
using Newtonsoft.Json;
using Semver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.GmpmBindings
{
    public class GmpmPackageHandler : IPackageHandler
    {
        /// <summary>
        /// Static, so the guard spans all handler instances; it is set and cleared only inside
        /// InvokeGMPMRunInstallProcess.
        /// </summary>
        private static bool Updating = false;
        /// <summary>
        /// Holds the exit code of the last install run; it is reset to 0 before each run and set to
        /// -1 when the binding call throws.
        /// </summary>
        private static int packageManagerExitCode = 0;

        public string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName) {
            return GmpmBindings.GetInstalledPackageJsonFile(sourceInstallDir, scopedPackageName);
        }

        public IReadOnlyList<GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir, List<string> packageNames) {
            // Each entry pairs a package name key with its dependency names; both are parsed with
            // PackageName.Parse, and the output keeps the dictionary's enumeration order.
            return GmpmBindings.GetInstalledPackageDependencies(packagesInstallDir, packageNames)
                .Select(kvp =>
                {
                    var packageName = PackageName.Parse(kvp.Key);
                    var dependencies = kvp.Value.Select(PackageName.Parse).ToList();
                    return new GetInstalledDependencyResult(packageName, dependencies);
                })
                .ToList();
        }

        public Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir) {
            return GmpmBindings.GetInstalledPackageDependencyTreeRoots(_packagesInstallDir);
        }

        public async Task<IReadOnlyList<PackageInfo>> GetAvailablePackages(string _packageRemote,
                                string _packagesPath,
                                string _username,
                                string _password,
                                string _gmToken = null,
                                string _deviceId = null) {
            // Null credentials become empty strings here, whereas GetPackageVersions and
            // GetPackageVersionsInfo pass them through unchanged.
            var packages = await GmpmBindings.GetAvailablePackages(_packageRemote, _packagesPath, _username ?? string.Empty, _password ?? string.Empty, _gmToken, _deviceId);
            // Only the dictionary's values are used, and entries for which PackageInfo.FromJson
            // yields null are dropped by OfType.
            return packages.Values.Select(PackageInfo.FromJson).OfType<PackageInfo>().ToList();
        }

        public async Task<IReadOnlyList<SemVersion>> GetPackageVersions(string _packageRemote,
                                string _packageName,
                                string _username,
                                string _password,
                                string _gmToken = null,
                                string _deviceId = null) {
            var versions = await GmpmBindings.GetPackageVersions(_packageRemote, _packageName, _username, _password, _gmToken, _deviceId);
            // A null list from the bindings gives an empty result instead of an exception.
            if (versions == null) {
                return new List<SemVersion>();
            }
            return versions.Select(v =>
            {
                // Strict parsing rejects shorthand forms such as "1.2" or a leading "v". Those
                // yield null and OfType removes them, so ["1.0.0", "1.2", "2.0.0-beta"] becomes
                // [1.0.0, 2.0.0-beta].
                if (SemVersion.TryParse(v, SemVersionStyles.Strict, out var version)) {
                    return version;
                }
                return null;
            }).OfType<SemVersion>().ToList();
        }

        public Task<string> GetPackageVersionsInfo(string _packageRemote,
                                string _packageName,
                                string _username,
                                string _password,
                                string _gmToken = null,
                                string _deviceId = null) {
            return GmpmBindings.GetPackageVersionsInfo(_packageRemote, _packageName, _username, _password, _gmToken, _deviceId);
        }

        public int InvokeGMPMRunUninstallProcess(
                                string _packageToUninstall,
                                string _packagesInstallDir,
                                bool removeDependencies) {
            return GmpmBindings.InvokeGMPMRunUninstallProcess(
                _packageToUninstall,
                _packagesInstallDir,
                removeDependencies);
        }

        public async Task<PackageInfo> GetPackageInfo(
                                string _packageRemote,
                                string _packageName,
                                string _version,
                                string _username,
                                string _password,
                                string _gmToken = null,
                                string _deviceId = null) {
            // Any exception from the direct lookup or from parsing its JSON is swallowed, and the
            // method continues to the versions-document fallback.
            try {
                var packageInfoJson = await GmpmBindings.GetPackageInfo(_packageRemote, _packageName, _version, _username ?? string.Empty, _password ?? string.Empty, _gmToken, _deviceId);
                return PackageInfo.FromJson(packageInfoJson);
            } catch (Exception) {
            }
            // The fallback expects a JSON object whose "versions" property maps version strings to
            // objects. The lookup uses the exact _version text, so "1.0" does not match a "1.0.0"
            // key.
            var versionsInfo = await GetPackageVersionsInfo(_packageRemote, _packageName, _username, _password, _gmToken, _deviceId);
            var parsedVersionsInfo = JsonConvert.DeserializeObject(versionsInfo);
            Dictionary<string, object> version_info = ((dynamic)parsedVersionsInfo).versions.ToObject<Dictionary<string, object>>();
            if (version_info.TryGetValue(_version, out var versionInfo)) {
                // Nested values come back as JSON tokens, so ToString yields their JSON text for
                // PackageInfo.FromJson.
                var versionInfoJson = versionInfo.ToString();
                if (string.IsNullOrEmpty(versionInfoJson)) {
                    return null;
                }
                return PackageInfo.FromJson(versionInfoJson);
            }

            // Reached when the versions document has no key equal to _version.
            throw new Exception("No matching version found");
        }

        public async Task<PackageInstallResult> InstallPackage(PackageName _packageName, SemVersion _packageVersion, string _packagesInstallDir, string _packageRemote, string _username, string _password, string _gmToken = null, string _deviceId = null) {
            // The path depends only on the scoped name, so two installs of the same package share
            // one file; GetTempInstallPath deletes any stale copy first.
            var tempInstallPath = GetTempInstallPath(_packageName.ScopedName);
            // Writes the package file at tempInstallPath, which the install run below receives as
            // its packages file.
            GmpmBindings.CreatePackageFile(tempInstallPath, _packageName.ScopedName, _packageVersion.ToString(), "default");
            var result = await InvokeGMPMRunInstallProcess(tempInstallPath, _packagesInstallDir, _packageRemote, _username, _password, _gmToken, _deviceId);
            return result.ToPackageInstallResult();
        }

        private static string GetTempInstallPath(string _subFolder) {
            // The scoped name becomes a subfolder under the system temp folder, and
            // CreateDirectory builds every missing level. A name such as "@scope/pkg" therefore
            // gives nested folders ending in pkg/package.json.
            var tempPackageInstallDirectory = Path.Combine(Path.GetTempPath(), "GameMaker", "PackageInstalls", _subFolder);
            Directory.CreateDirectory(tempPackageInstallDirectory);
            var tempInstallPath = Path.Combine(tempPackageInstallDirectory, "package.json");

            // Remove old packages file if it exists.
            if (File.Exists(tempInstallPath)) {
                File.Delete(tempInstallPath);
            }
            return tempInstallPath;
        }

        private async Task<GMPMResult> InvokeGMPMRunInstallProcess(string _packagesFile, string _packagesInstallDir, string _packageRemote, string _username, string _password, string _gmToken = null, string _deviceId = null) {
            // The concurrency check comes first, so a busy handler reports InvokeMultiple even for
            // blank arguments. All checks run before Updating is set, so a rejected call leaves
            // the flag untouched.
            if (Updating) {
                return new GMPMResult(false, "", GMPMFailReason.InvokeMultiple);
            }
            if (string.IsNullOrWhiteSpace(_packagesFile)) {
                return new GMPMResult(false, "", GMPMFailReason.InvalidPackagesFile);
            }
            if (string.IsNullOrWhiteSpace(_packagesInstallDir)) {
                return new GMPMResult(false, "", GMPMFailReason.InvalidInstallDir);
            }
            if (string.IsNullOrWhiteSpace(_packageRemote)) {
                return new GMPMResult(false, "", GMPMFailReason.InvalidRemote);
            }

            // Set only after validation passes and cleared after the run, both on normal
            // completion and after the catch has handled an exception.
            Updating = true;
            packageManagerExitCode = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try {
                packageManagerExitCode = await GmpmBindings.InvokeGMPMRunInstallProcess(_packagesFile, _packagesInstallDir, _packageRemote, _username, _password, _gmToken, _deviceId);
            } catch (Exception e) {
                // -1 marks a thrown exception, so the result below becomes GmpmFailed with exit
                // code -1.
                packageManagerExitCode = -1;
                Core.Utils.Log.WriteLine(Core.Utils.eLog.Error, "GMPM:RunInstallProcess failed: {0}", e.Message);
                if (e.InnerException != null) {
                    Core.Utils.Log.WriteLine(Core.Utils.eLog.Error, "InnerException : {0}", e.InnerException.Message);
                    Core.Utils.Log.WriteLine(Core.Utils.eLog.Error, e.InnerException.StackTrace.ToString());
                }
            }
            sw.Stop();
            var ms = sw.ElapsedMilliseconds;
            Console.WriteLine($"GMPM:RunInstallProcess: ms:{ms}");
            Updating = false;
            // The temp package file is deleted after every run that passed validation; calls
            // rejected above leave any file in place.
            File.Delete(_packagesFile);            
            // Any non-zero code, including -1, is reported as GmpmFailed carrying that code, with
            // an empty message.
            return packageManagerExitCode == 0 ? new GMPMResult(true) : new GMPMResult(false, "", GMPMFailReason.GmpmFailed, packageManagerExitCode);
        }
    }

}
