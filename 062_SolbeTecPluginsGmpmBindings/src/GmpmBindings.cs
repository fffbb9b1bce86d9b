/*
 * Loads an external package-manager assembly at runtime and exposes its static methods through
 * typed wrappers that call them by reflection. LoadGMPMAssembly has to run first: it resolves
 * every MethodInfo from the gmpm.Program type and sets gmpmAssemblyLoaded, which
 * InitialiseGMPMWithNPM checks before doing anything else. Initialisation picks an npm and node
 * pair from either custom paths or a bundled node cache. When that cache is stale or missing, it
 * is validated, re-extracted from a zip, and the initialisation is retried. The cache helpers
 * share RequiredNodeVersion and the .node-version marker file, so extraction writes exactly the
 * value that validation reads back. The query, install and uninstall wrappers call the cached
 * MethodInfo fields directly, so they depend on a successful load.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Core.CoreOS;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.GmpmBindings
{
    public static class GmpmBindings
    {
        /// <summary>
        /// Must equal the trimmed contents of the .node-version marker for the cache to count as
        /// valid, and also names the bundled archive, for example node-v24.14.1.zip.
        /// </summary>
        private const string RequiredNodeVersion = "24.14.1";
        /// <summary>
        /// Marker file written into the node root after a successful extraction; if it is absent,
        /// ValidateNodeCache rejects the cache.
        /// </summary>
        private const string CurrentNodeVersionFilename = ".node-version";

        /// <summary>
        /// Each field is resolved by LoadGMPMAssembly and invoked with a null target because every
        /// looked-up method is static; the fields stay null until a load succeeds.
        /// </summary>
        private static MethodInfo gmpmInitWithNPMMethod;
        private static MethodInfo gmpmRunInstallProcessMethod;
        private static MethodInfo gmpmRunUninstallProcessMethod;
        private static MethodInfo gmpmGetAvailablePackagesMethod;
        private static MethodInfo gmpmGetPackageInfoMethod;
        private static MethodInfo gmpmGetPackageVersionsMethod;
        private static MethodInfo gmpmGetPackageVersionsInfoMethod;
        private static MethodInfo gmpmGetInstalledPackageJsonFileMethod;
        private static MethodInfo gmpmGetInstalledPackageVersionsMethod;
        private static MethodInfo gmpmGetInstalledPackageDependencies;
        private static MethodInfo gmpmGetAllInstalledPackageDependencyTreeRootsMethod;
        private static MethodInfo gmpmCreatePackageFileMethod;
        /// <summary>
        /// Set true only after all method lookups have run; InitialiseGMPMWithNPM reports
        /// GmpmAssemblyNotLoaded while it is false.
        /// </summary>
        public  static bool gmpmAssemblyLoaded     = false;
        /// <summary>
        /// Derived from InitWithNPM's return code (0 means ready), so later initialisation calls
        /// report success without running InitWithNPM again.
        /// </summary>
        public static bool gmpmInitialised         = false;

        /// <summary>
        /// Loads the assembly next to the given path, trying the plain build first and then a build
        /// whose file name carries a trailing d.
        /// </summary>
        internal static void LoadGMPMAssembly(string _gmpmPath)
        {
            // An executable path is swapped for its sibling library, for example C:\tools\gmpm.exe
            // becomes C:\tools\gmpm.dll, and the load is done from that file.
            if (Path.GetExtension(_gmpmPath) == ".exe")
            {
                _gmpmPath = Path.Combine(Path.GetDirectoryName(_gmpmPath), Path.GetFileNameWithoutExtension(_gmpmPath) + ".dll");
            }
            Log.WriteLine(eLog.Network, "GMPM: Loading assembly {0}", _gmpmPath);
            Assembly aGmpm = null;
            try
            {
                aGmpm = Assembly.LoadFrom(_gmpmPath);
                Log.WriteLine(eLog.Network, "GMPM: Assembly loaded successfully {0}", _gmpmPath);
            }
            catch (Exception)
            {
                // Any exception from the first load triggers this retry, which inserts d before
                // the extension, so gmpm.dll becomes gmpmd.dll.
                _gmpmPath = Path.Combine(Path.GetDirectoryName(_gmpmPath), Path.GetFileNameWithoutExtension(_gmpmPath) + "d" + Path.GetExtension(_gmpmPath));
                Log.WriteLine(eLog.Network, "GMPM: Assembly load failed. Attempting to load debug assembly {0}", _gmpmPath);
                try
                {
                    aGmpm = Assembly.LoadFrom(_gmpmPath);
                    Log.WriteLine(eLog.Network, "GMPM: Debug assembly loaded successfully {0}", _gmpmPath);
                }
                catch (Exception)
                {
                    Log.WriteLine(eLog.Network, "GMPM: Debug assembly load failed {0}", _gmpmPath);
                    // Clears the flag even if an earlier call had set it, so a failed reload
                    // leaves the bindings reported as not loaded.
                    gmpmAssemblyLoaded = false;
                }
            }
            if (aGmpm != null)
            {
                Log.WriteLine(eLog.Network, "GMPM: Obtaining assembly methods {0}", _gmpmPath);
                // Every lookup targets public static members of gmpm.Program; GetMethod yields
                // null for a name that is not found, and that wrapper's field then stays null.
                Type tGmpm                                      = aGmpm.GetType("gmpm.Program");
                gmpmInitWithNPMMethod                           = tGmpm.GetMethod("InitWithNPM", BindingFlags.Public | BindingFlags.Static);
                gmpmRunInstallProcessMethod                     = tGmpm.GetMethod("RunInstallProcess", BindingFlags.Public | BindingFlags.Static);
                gmpmRunUninstallProcessMethod                   = tGmpm.GetMethod("RunUninstallProcess", BindingFlags.Public | BindingFlags.Static);
                gmpmGetAvailablePackagesMethod                  = tGmpm.GetMethod("GetAvailablePackages", BindingFlags.Public | BindingFlags.Static);
                gmpmGetPackageInfoMethod                        = tGmpm.GetMethod("GetPackageInfo", BindingFlags.Public | BindingFlags.Static);
                gmpmGetPackageVersionsMethod                    = tGmpm.GetMethod("GetPackageVersions", BindingFlags.Public | BindingFlags.Static);
                gmpmGetPackageVersionsInfoMethod                = tGmpm.GetMethod("GetPackageVersionsInfo", BindingFlags.Public | BindingFlags.Static);
                gmpmGetInstalledPackageJsonFileMethod           = tGmpm.GetMethod("GetInstalledPackageJsonFile", BindingFlags.Public | BindingFlags.Static);
                gmpmGetInstalledPackageVersionsMethod           = tGmpm.GetMethod("GetInstalledPackageVersions", BindingFlags.Public | BindingFlags.Static);
                gmpmGetInstalledPackageDependencies             = tGmpm.GetMethod("GetInstalledPackageDependencies", BindingFlags.Public | BindingFlags.Static);
                gmpmGetAllInstalledPackageDependencyTreeRootsMethod = tGmpm.GetMethod("GetAllInstalledPackageDependencyTreeRoots", BindingFlags.Public | BindingFlags.Static);
                gmpmCreatePackageFileMethod                     = tGmpm.GetMethod("CreatePackageFile", BindingFlags.Public | BindingFlags.Static);
                gmpmAssemblyLoaded = true;
            }
            Log.WriteLine(eLog.Network, "GMPM: Assembly setup {0}", gmpmAssemblyLoaded ? "successful" : "failed");
        }

        /// <summary>
        /// Reports through onComplete rather than a return value. An existing initialisation or a
        /// synchronous init from custom or cached paths reports before returning. When the cache
        /// has to be extracted, the report comes later from the extraction callback.
        /// </summary>
        internal static void InitialiseGMPMWithNPM(string nodeRootPath, string customNPMPath, string customNodePath, Action<GMPMResult> onComplete)
        {
            // No resolved methods means nothing can be invoked, so the caller is told immediately.
            if (!gmpmAssemblyLoaded)
            {
                onComplete?.Invoke(new GMPMResult(false, "", GMPMFailReason.GmpmAssemblyNotLoaded));
                return;
            }

            if (!gmpmInitialised)
            {
                // Stays 0 on the extraction branch, so neither the failure report nor the success
                // report below fires there; the extraction callback reports instead.
                int code = 0;
                // Check if user has set up custom version
                if (!string.IsNullOrEmpty(customNPMPath) && !string.IsNullOrEmpty(customNodePath))
                {
                    // Both custom paths must be non-empty; if only one is set, control falls
                    // through to the cache branches.
                    code = InitialiseGMPMWithNPM(customNPMPath, customNodePath);
                }
                // Check if cached version is valid
                else if (!ValidateNodeCache(nodeRootPath))
                {
                    // Extract the bundled node package to the node directory
                    ExtractNodePackage(nodeRootPath, _onComplete: (GMPMResult result) =>
                    {
                        // Revalidates after extraction and then re-enters this method, which now
                        // takes the cached-path branch because the cache passes validation and the
                        // custom paths are still incomplete.
                        if (result.success && ValidateNodeCache(nodeRootPath))
                        {
                            InitialiseGMPMWithNPM(nodeRootPath, customNPMPath, customNodePath, onComplete);
                        }
                        else
                        {
                            // An extraction that succeeded but still fails validation becomes an
                            // UnableToExtractNpm failure; an extraction failure is passed through
                            // unchanged.
                            onComplete?.Invoke(result.success ? new GMPMResult(false, "Extracted node cache failed validation", GMPMFailReason.UnableToExtractNpm) : result);
                        }
                    });
                }
                else
                {
                    // The cache helpers return quoted command fragments rather than bare paths,
                    // and these are handed straight to InitWithNPM.
                    code = InitialiseGMPMWithNPM(GetCacheNPMPath(nodeRootPath), GetCacheNodePath(nodeRootPath));
                }

                if (code != 0)
                {
                    // Any nonzero InitWithNPM code, from custom or cached paths alike, is reported
                    // as UnableToExtractNpm with the code in the message.
                    onComplete?.Invoke(new GMPMResult(false, $"InitWithNPM returned {code}", GMPMFailReason.UnableToExtractNpm));
                }
            }

            // Reached both after a first successful init in this call and when already initialised
            // earlier, giving success in either case.
            if (gmpmInitialised)
            {
                onComplete?.Invoke(new GMPMResult(true));
            }
        }

        /// <summary>
        /// Calls InitWithNPM with two output callbacks that both write to StudioConsole, and stores
        /// whether the result was 0; it relies on LoadGMPMAssembly having resolved the method.
        /// </summary>
        internal static int InitialiseGMPMWithNPM(string _npmPath, string _nodePath)
        {
            int result = (int)gmpmInitWithNPMMethod.Invoke(null, [_npmPath, _nodePath,
                new Action<string>(s => { StudioConsole.Write(s); }),
                new Action<string>(s => { StudioConsole.Write(s); })
                ]);
            gmpmInitialised = (result == 0);
            return result;
        }

        /// <summary>
        /// The asynchronous wrappers cast the object returned by Invoke to the matching Task type
        /// and await it. The argument array is matched to the target's parameters by position, so
        /// its order must follow the target's signature.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetAvailablePackages(
            string _packageRemote,
            string _packagesPath,
            string _username,
            string _password,
            string? _gmToken = null,
            string? _deviceId = null
           )
        {
            return await (Task<Dictionary<string, string>>)gmpmGetAvailablePackagesMethod.Invoke(null, [
                _packageRemote,
                _packagesPath,
                _username,
                _password,
                _gmToken,
                _deviceId
                ]);
        }

        public static async Task<string> GetPackageInfo(
            string _packageRemote,
            string _packageName,
            string _version,
            string _username,
            string _password,
            string? _gmToken       = null,
            string? _deviceId      = null
            )
        {
            return await (Task<string>)gmpmGetPackageInfoMethod.Invoke(null, [
                _packageRemote,
                _packageName,
                _version,
                _username,
                _password,
                _gmToken,
                _deviceId
                ]);
        }

        public static async Task<List<string>> GetPackageVersions(
            string _packageRemote,
            string _packageName,
            string _username,
            string _password,
            string? _gmToken   = null,
            string? _deviceId  = null
            )
        {
            // Unlike GetAvailablePackages and GetPackageInfo, this wrapper and
            // GetPackageVersionsInfo replace null credentials with empty strings before the call.
            return await (Task<List<string>>)gmpmGetPackageVersionsMethod.Invoke(null, [
                _packageRemote,
                _packageName,
                _username ?? string.Empty,
                _password ?? string.Empty,
                _gmToken,
                _deviceId
                ]);
        }

        public static async Task<string> GetPackageVersionsInfo(
            string _packageRemote,
            string _packageName,
            string _username,
            string _password,
            string? _gmToken     = null,
            string? _deviceId    = null
            )
        {
            return await (Task<string>)gmpmGetPackageVersionsInfoMethod.Invoke(null, [
                _packageRemote,
                _packageName,
                _username ?? string.Empty,
                _password ?? string.Empty,
                _gmToken,
                _deviceId
                ]);
        }

        /// <summary>
        /// The synchronous wrappers return the target's result cast to the expected type; an
        /// exception thrown inside the target reaches the caller wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static string GetInstalledPackageJsonFile(
            string _installRoot,
            string _scopedPackageName
           )
        {
            return (string)gmpmGetInstalledPackageJsonFileMethod.Invoke(null, [
                _installRoot,
                _scopedPackageName
                ]);
        }

        public static Dictionary<string, string> GetInstalledPackageVersions(
            string _packagesInstallDir,
            List<string> _packageNames
           )
        {
            return (Dictionary<string, string>)gmpmGetInstalledPackageVersionsMethod.Invoke(null, [
                _packagesInstallDir,
                _packageNames
                ]);
        }

        public static Dictionary<string, List<string>> GetInstalledPackageDependencies(
            string _packagesInstallDir,
            List<string> _packageNames
           )
        {
            return (Dictionary<string, List<string>>)gmpmGetInstalledPackageDependencies.Invoke(null, [
                _packagesInstallDir,
                _packageNames
                ]);
        }

        public static Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(
            string _packagesInstallDir
           )
        {
            return (Dictionary<string, string>)gmpmGetAllInstalledPackageDependencyTreeRootsMethod.Invoke(null, [
                _packagesInstallDir
                ]);
        }

        /// <summary>
        /// Returns the target's integer result unchanged and forwards removeDependencies as given.
        /// </summary>
        public static int InvokeGMPMRunUninstallProcess(
            string _packageToUninstall,
            string _packagesInstallDir,
            bool removeDependencies
           )
        {
            return (int)gmpmRunUninstallProcessMethod.Invoke(null, [
                _packageToUninstall,
                _packagesInstallDir,
                removeDependencies
                ]);
        }

        /// <summary>
        /// Awaits the install task and returns its integer result unchanged, leaving the meaning of
        /// the code to the caller.
        /// </summary>
        public static async Task<int> InvokeGMPMRunInstallProcess(
            string _packagesFile,
            string _packagesInstallDir,
            string _packageRemote,
            string _username,
            string _password,
            string? _gmToken   = null,
            string? _deviceId  = null
           )
        {
            return await (Task<int>)gmpmRunInstallProcessMethod.Invoke(null, [
                _packagesFile,
                _packagesInstallDir,
                _packageRemote,
                _username,
                _password,
                _gmToken,
                _deviceId
                ]);
        }

        /// <summary>
        /// Builds a single-entry name-to-version map, for example {"pkg": "1.2.0"}, and passes it
        /// along with the file path and defaultString; any return value from the target is
        /// discarded.
        /// </summary>
        public static void CreatePackageFile(
            string packageFile,
            string packageName,
            string packageVersion,
            string defaultString
           )
        {
            var _packagesToInstall = new Dictionary<string, string> { { packageName, packageVersion } };
            gmpmCreatePackageFileMethod.Invoke(null, [ packageFile, _packagesToInstall, defaultString]);
        }

        /// <summary>
        /// Returns true only when the marker matches RequiredNodeVersion and the cached node binary
        /// exits with 0 for --version. An unsupported OS type throws rather than returning false.
        /// </summary>
        public static bool ValidateNodeCache(string _nodeRoot)
        {
            var versionFile = Path.Combine(_nodeRoot, CurrentNodeVersionFilename);
            if (File.Exists(versionFile))
            {
                // Trimming lets a trailing newline pass, so "24.14.1\n" still matches.
                var fileContents = File.ReadAllText(versionFile).Trim();
                if (fileContents != RequiredNodeVersion)
                {
                    Log.WriteLine(eLog.Network, $"Node cache version mismatch (Current: {fileContents}, Expected: {RequiredNodeVersion}). Invalidating cache");
                    return false;
                }
            }
            else
            {
                Log.WriteLine(eLog.Network, "Node cache has no current version file. Invalidating cache");
                return false;
            }

            string nodePath;

            // Windows uses the node.exe layout, while Mac and Linux share the bin/node layout. An
            // unlisted type throws rather than returning false.
            switch (Platform.OSType)
            {
                case OSType.Windows:
                    {
                        nodePath = Path.Combine(_nodeRoot, "node", "node.exe");
                        break;
                    }
                case OSType.Mac:
                    {
                        nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        break;
                    }
                case OSType.Linux:
                    {
                        nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        break;
                    }
                default:
                    {
                        Console.WriteLine("GMPM is not supported for this OS type");
                        throw new NotImplementedException();
                    }
            }
            if (!string.IsNullOrWhiteSpace(nodePath) && File.Exists(nodePath))
            {
                var sb = new StringBuilder();
                // The output is collected into sb and logged whatever the exit code turns out to
                // be.
                var cmd = new CmdProcess(nodePath, "--version", eOutputStream.None, true, null, sb);
                var returnValue = cmd.Run(true);
                Log.WriteLine(eLog.Network, sb.ToString());
                if (returnValue == 0)
                {
                    return true;
                }
                else if (Platform.OSType != 0)
                {
                    _ = new CmdProcess("chmod", $"+x \"{nodePath}\"", eOutputStream.None, true).Run(true);
                    returnValue = cmd.Run(true);
                    if (returnValue == 0)
                    {
                        return true;
                    }

                }
            }
            // Reached when the binary is missing or still fails after the retry.
            return false;
        }

        /// <summary>
        /// Returns a command fragment, not a bare path. The 0 case wraps npm.cmd in double quotes.
        /// Mac and Linux return node and npm-cli.js as two single-quoted tokens, for example
        /// '/root/node/bin/node' '/root/node/lib/node_modules/npm/bin/npm-cli.js'.
        /// </summary>
        public static string GetCacheNPMPath(string _nodeRoot)
        {
            switch (Platform.OSType)
            {
                case 0:
                    {
                        var npmPath = Path.Combine(_nodeRoot, "node", "npm.cmd");
                        return $"\"{npmPath}\"";
                    }
                case OSType.Mac:
                    {
                        var nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        var npmPath = Path.Combine(_nodeRoot, "node", "lib", "node_modules", "npm", "bin", "npm-cli.js");
                        return $"'{nodePath}' '{npmPath}'";
                    }
                case OSType.Linux:
                    {
                        var nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        var npmPath = Path.Combine(_nodeRoot, "node", "lib", "node_modules", "npm", "bin", "npm-cli.js");
                        return $"'{nodePath}' '{npmPath}'";
                    }
                default:
                    {
                        Console.WriteLine("GMPM is not supported for this OS type");
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Quotes the node binary path in the same style that GetCacheNPMPath uses for the same OS
        /// type; an unsupported type prints a message and throws.
        /// </summary>
        public static string GetCacheNodePath(string _nodeRoot)
        {
            switch (Platform.OSType)
            {
                case 0:
                    {
                        var nodePath = Path.Combine(_nodeRoot, "node", "node.exe");
                        return $"\"{nodePath}\"";
                    }
                case OSType.Mac:
                    {
                        var nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        return $"'{nodePath}'";
                    }
                case OSType.Linux:
                    {
                        var nodePath = Path.Combine(_nodeRoot, "node", "bin", "node");
                        return $"'{nodePath}'";
                    }
                default:
                    {
                        Console.WriteLine("GMPM is not supported for this OS type");
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Replaces the node directory under _destDir with the bundled archive's contents. It
        /// reports through _onComplete from the extractor's callback, so the result arrives after
        /// this method returns.
        /// </summary>
        private static void ExtractNodePackage(string _destDir, Action<GMPMResult> _onComplete = null, Action<float> _progress = null)
        {
            // Deleting the existing node directory first stops files from an older version mixing
            // with the new extraction.
            var nodePath = Path.Combine(_destDir, "node");
            if (Directory.Exists(nodePath))
            {
                Log.WriteLine(eLog.Network, "Removing stale node installation at " + nodePath);
                Directory.Delete(nodePath, true);
            }

            // The archive is looked up in the directory of the expanded ${gmpm_path} value, under
            // a name built from RequiredNodeVersion.
            ZipUtil.ExtractAsync(
                Path.Combine(Path.GetDirectoryName(MacroExpansion.Expand("${gmpm_path}")), $"node-v{RequiredNodeVersion}.zip"),
                _destDir,
                (bool _success, string _errorMsg) =>
                {
                    Log.WriteLine(eLog.Network, "Extract Complete:success={0}", _success);
                    if (!_success)
                    {
                        _onComplete?.Invoke(new GMPMResult(false, _errorMsg, GMPMFailReason.UnableToExtractNpm));
                        return;
                    }
                    // The marker is written only after a successful extract, so the version check
                    // in ValidateNodeCache follows a completed extraction.
                    File.WriteAllText(Path.Combine(_destDir, CurrentNodeVersionFilename), RequiredNodeVersion);
                    _onComplete?.Invoke(new GMPMResult(true));
                },
                (int _percentComplete) =>
                {
                    // Percent progress is scaled into the range 0 to 0.8, so 50 percent becomes
                    // 0.5 * 0.8 = 0.4, and this method never reports the rest of the range.
                    _progress?.Invoke((_percentComplete * 0.01f) * 0.8f);
                }, ZipUtil.ArchiveType.Zip);
        }

    }
}
