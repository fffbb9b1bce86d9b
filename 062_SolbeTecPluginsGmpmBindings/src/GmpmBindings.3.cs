/*
 * Wraps a separately loaded package-manager assembly by finding its static methods through
 * reflection and forwarding calls to them, then adapts the results to the host's package handler
 * interface. LoadGMPMAssembly must run first, because it fills the shared MethodInfo fields and
 * the loaded flag, and every forwarding call invokes one of those fields. GmpmPreferences drives
 * startup. It loads the assembly, then initialises it with npm and node paths, using either custom
 * ones or a local node cache that is extracted from an archive beside the assembly when missing.
 * On success it installs a GmpmPackageHandler, whose install path writes a one-entry temporary
 * package file, allows only one install at a time through a static flag, and deletes the file
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.GmpmBindings
{
  /// <summary>
  /// Its state is process-wide: the method handles and both flags are shared by every caller and
  /// are set only by LoadGMPMAssembly and InitialiseGMPMWithNPM.
  /// </summary>
  public static class GmpmBindings
  {
    // Reflection to obtain methods
    // Public Initialisation Methods

    private static MethodInfo gmpmInitWithNPMMethod,
                              gmpmRunInstallProcessMethod,
                              gmpmRunUninstallProcessMethod,
                              gmpmGetAvailablePackagesMethod,
                              gmpmGetPackageInfoMethod,
                              gmpmGetPackageVersionsMethod,
                              gmpmGetPackageVersionsInfoMethod,
                              gmpmGetInstalledPackageJsonFileMethod,
                              gmpmGetInstalledPackageVersionsMethod,
                              gmpmGetInstalledPackageDependencies,
                              gmpmGetAllInstalledPackageDependencyTreeRootsMethod,
                              gmpmCreatePackageFileMethod;

    /// <summary>
    /// Set true only after the assembly has loaded and its methods have been looked up;
    /// InitialiseGMPMWithNPM refuses to run while it is false.
    /// </summary>
    public static bool gmpmAssemblyLoaded;
    /// <summary>
    /// True once InitWithNPM has returned 0; later calls to InitialiseGMPMWithNPM skip
    /// initialisation and report success straight away.
    /// </summary>
    public static bool gmpmInitialised;

    // GMPM Plugin Functions
    internal static void LoadGMPMAssembly(string _gmpmPath)
    {
      // Make sure the .dll is referenced, not the .exe. otherwise loading the .exe as an assembly will break.
      if (Path.GetExtension(_gmpmPath) == ".exe")
      {
        // Swaps only the extension and keeps the folder, e.g. tools/gmpm.exe becomes
        // tools/gmpm.dll.
        _gmpmPath = Path.Combine(Path.GetDirectoryName(_gmpmPath), Path.GetFileNameWithoutExtension(_gmpmPath) + ".dll");
      }

      Log.WriteLine(eLog.ConsoleOnly, "GMPM: Loading assembly {0}", _gmpmPath);
      // Stays null if both load attempts fail, which skips the method lookup below and leaves
      // gmpmAssemblyLoaded false.
      Assembly assembly = null;

      try
      {
        assembly = Assembly.LoadFrom(_gmpmPath);
        Log.WriteLine(eLog.ConsoleOnly, "GMPM: Assembly loaded successfully {0}", _gmpmPath);
      }
      catch (Exception e)
      {
        // The fallback inserts a d before the extension, e.g. gmpm.dll becomes gmpmd.dll, and
        // tries that path once.
        _gmpmPath = Path.Combine(Path.GetDirectoryName(_gmpmPath), Path.GetFileNameWithoutExtension(_gmpmPath) + "d" + Path.GetExtension(_gmpmPath));
        Log.WriteLine(eLog.ConsoleOnly, "GMPM: Assembly load failed. Attempting to load debug assembly {0}", _gmpmPath);

        try
        {
          assembly = Assembly.LoadFrom(_gmpmPath);
          Log.WriteLine(eLog.ConsoleOnly, "GMPM: Debug assembly loaded successfully {0}", _gmpmPath);
        }
        catch (Exception e2)
        {
          Log.WriteLine(eLog.ConsoleOnly, "GMPM: Debug assembly load failed {0}", _gmpmPath);
          gmpmAssemblyLoaded = false;
        }
      }

      if (assembly != null)
      {
        Log.WriteLine(eLog.ConsoleOnly, "GMPM: Obtaining assembly methods {0}", _gmpmPath);
        // All twelve methods are looked up as public static members of the gmpm.Program type; each
        // binding below casts the Invoke result to the exact return type it expects.
        var programType = assembly.GetType("gmpm.Program");
        gmpmInitWithNPMMethod                             = programType.GetMethod("InitWithNPM",                              BindingFlags.Public | BindingFlags.Static);
        gmpmRunInstallProcessMethod                       = programType.GetMethod("RunInstallProcess",                        BindingFlags.Public | BindingFlags.Static);
        gmpmRunUninstallProcessMethod                     = programType.GetMethod("RunUninstallProcess",                      BindingFlags.Public | BindingFlags.Static);
        gmpmGetAvailablePackagesMethod                    = programType.GetMethod("GetAvailablePackages",                     BindingFlags.Public | BindingFlags.Static);
        gmpmGetPackageInfoMethod                          = programType.GetMethod("GetPackageInfo",                           BindingFlags.Public | BindingFlags.Static);
        gmpmGetPackageVersionsMethod                      = programType.GetMethod("GetPackageVersions",                       BindingFlags.Public | BindingFlags.Static);
        gmpmGetPackageVersionsInfoMethod                  = programType.GetMethod("GetPackageVersionsInfo",                   BindingFlags.Public | BindingFlags.Static);
        gmpmGetInstalledPackageJsonFileMethod             = programType.GetMethod("GetInstalledPackageJsonFile",              BindingFlags.Public | BindingFlags.Static);
        gmpmGetInstalledPackageVersionsMethod             = programType.GetMethod("GetInstalledPackageVersions",              BindingFlags.Public | BindingFlags.Static);
        gmpmGetInstalledPackageDependencies               = programType.GetMethod("GetInstalledPackageDependencies",          BindingFlags.Public | BindingFlags.Static);
        gmpmGetAllInstalledPackageDependencyTreeRootsMethod = programType.GetMethod("GetAllInstalledPackageDependencyTreeRoots",BindingFlags.Public | BindingFlags.Static);
        gmpmCreatePackageFileMethod                       = programType.GetMethod("CreatePackageFile",                        BindingFlags.Public | BindingFlags.Static);
        gmpmAssemblyLoaded = true;
      }

      Log.WriteLine(eLog.ConsoleOnly, "GMPM: Assembly setup {0}", gmpmAssemblyLoaded ? "successful" : "failed");
    }

    /// <summary>
    /// Reports through onComplete rather than a return value because the cache-extraction branch
    /// finishes asynchronously. Custom npm and node paths are used only when both are non-empty;
    /// otherwise the node cache under nodeRootPath is validated and, if needed, extracted first.
    /// </summary>
    internal static void InitialiseGMPMWithNPM(string nodeRootPath, string customNPMPath, string customNodePath, Action<GMPMResult> onComplete)
    {
      if (!gmpmAssemblyLoaded)
      {
        // Fails early without touching the reflected method fields, which stay unset until the
        // assembly has loaded.
        onComplete?.Invoke(new GMPMResult(false, "", GMPMFailReason.GmpmAssemblyNotLoaded));
        return;
      }

      if (!gmpmInitialised)
      {
        // Stays 0 on the extraction branch, so neither report below fires there; that branch
        // reports from its own callback instead.
        int code = 0;
        if (!string.IsNullOrEmpty(customNPMPath) && !string.IsNullOrEmpty(customNodePath))
        {
          code = InitialiseGMPMWithNPM(customNPMPath, customNodePath);
        }
        else if (!ValidateNodeCache(nodeRootPath))
        {
          // Once extraction succeeds and node passes validation, this method calls itself again,
          // and that second call takes the cached-path branch.
          ExtractNodePackage(nodeRootPath,
            (result) =>
            {
              if (result.success && ValidateNodeCache(nodeRootPath))
              {
                InitialiseGMPMWithNPM(nodeRootPath, customNPMPath, customNodePath, onComplete);
              }
              else
              {
                // A successful extraction that still fails validation is reported as
                // UnableToExtractNpm; a failed extraction passes its own result, with its error
                // message, straight through.
                onComplete?.Invoke(result.success ? new GMPMResult(false, "", GMPMFailReason.UnableToExtractNpm) : result);
              }
            });
        }
        else
        {
          // The cache helpers return already-quoted strings; on Linux and macOS the npm value is a
          // node path plus an npm-cli.js path, which InitWithNPM receives as the npm command.
          code = InitialiseGMPMWithNPM(GetCacheNPMPath(nodeRootPath), GetCacheNodePath(nodeRootPath));
        }

        if (code != 0)
        {
          // The return code goes into the message text; the two-argument overload left
          // gmpmInitialised false, so the success report below is skipped.
          onComplete?.Invoke(new GMPMResult(false, $"InitWithNPM returned {code}", GMPMFailReason.UnableToExtractNpm));
        }
      }

      // Covers the synchronous paths only; a non-zero custom or cached init has reported above.
      if (gmpmInitialised)
      {
        // Also reached on a repeat call after a successful initialisation, which reports success
        // without invoking InitWithNPM again.
        onComplete?.Invoke(new GMPMResult(true, "", GMPMFailReason.None));
      }
    }

    /// <summary>
    /// Passes two callbacks that forward each output string to the studio console, and records
    /// success only for code 0, e.g. a return of 1 leaves gmpmInitialised false.
    /// </summary>
    internal static int InitialiseGMPMWithNPM(string _npmPath, string _nodePath)
    {
      int returnCode = (int)gmpmInitWithNPMMethod.Invoke(null, new object[] { _npmPath, _nodePath, new Action<string>(s => StudioConsole.Write(s)), new Action<string>(s => StudioConsole.Write(s)) });
      gmpmInitialised = returnCode == 0;
      return returnCode;
    }

    public static async Task<Dictionary<string, string>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password)
    {
      // Invoke returns the reflected method's task boxed as object, so the cast must name its
      // exact generic type; awaiting it then surfaces that task's own exceptions.
      Task<Dictionary<string, string>> task = (Task<Dictionary<string, string>>) gmpmGetAvailablePackagesMethod.Invoke(null, new object[] { _packageRemote, _packagesPath, _username, _password });
      return await task;
    }

    public static async Task<string> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password) {
      Task<string> task = (Task<string>) gmpmGetPackageInfoMethod.Invoke(null, new object[] { _packageRemote, _packageName, _version, _username, _password }); 
      return await task;
    }

    public static async Task<List<string>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password) {
      // Null credentials become empty strings here; for GetAvailablePackages and GetPackageInfo,
      // GmpmPackageHandler makes that substitution before calling instead.
      Task<List<string>> task = (Task<List<string>>) gmpmGetPackageVersionsMethod.Invoke(null, new object[] { _packageRemote, _packageName, _username??string.Empty, _password??string.Empty }); 
      return await task;
    }

    public static async Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password) {
      Task<string> task = (Task<string>) gmpmGetPackageVersionsInfoMethod.Invoke(null, new object[] { _packageRemote, _packageName, _username??string.Empty, _password??string.Empty }); 
      return await task;
    }

    /// <summary>
    /// The installed-package queries below are synchronous: each forwards its arguments unchanged
    /// and casts the returned object to the expected type.
    /// </summary>
    public static string GetInstalledPackageJsonFile(string _installRoot, string _scopedPackageName){
      return (string)gmpmGetInstalledPackageJsonFileMethod.Invoke(null, new object[] { _installRoot, _scopedPackageName });
    }

    public static Dictionary<string, string> GetInstalledPackageVersions(string _packagesInstallDir, List<string> _packageNames){
      return (Dictionary<string, string>)gmpmGetInstalledPackageVersionsMethod.Invoke(null, new object[] { _packagesInstallDir, _packageNames });
    }

    public static Dictionary<string, List<string> > GetInstalledPackageDependencies(string _packagesInstallDir, List<string> _packageNames){
      return (Dictionary<string, List<string> >)gmpmGetInstalledPackageDependencies.Invoke(null, new object[] { _packagesInstallDir, _packageNames });
    }

    public static Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir){
      return (Dictionary<string, string>)gmpmGetAllInstalledPackageDependencyTreeRootsMethod.Invoke(null, new object[] { _packagesInstallDir });
    }

    /// <summary>
    /// Returns the reflected method's integer code unchanged; unlike installs, it has no
    /// one-at-a-time guard and no logging around it.
    /// </summary>
    public static int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir, bool removeDependencies)
    {
      int returnCode = (int)gmpmRunUninstallProcessMethod.Invoke(null, new object[] { _packageToUninstall, _packagesInstallDir, removeDependencies });
      return returnCode;
    }

    /// <summary>
    /// GmpmPackageHandler's private wrapper of the same name awaits this and adds argument checks,
    /// timing, the concurrency guard and package-file cleanup.
    /// </summary>
    public static async Task<int> InvokeGMPMRunInstallProcess(string _packagesFile, string _packagesInstallDir, string _packageRemote, string _username, string _password)
    {
      Task<int> task = (Task<int>)gmpmRunInstallProcessMethod.Invoke(null, new object [] { _packagesFile, _packagesInstallDir, _packageRemote, _username, _password });
      return await task;
    }

    /// <summary>
    /// Wraps the single name and version in a one-entry dictionary, e.g. ("pkg", "1.2.0"), and
    /// passes it with the file path and defaultString to the reflected method.
    /// </summary>
    public static void CreatePackageFile(string packageFile, string packageName, string packageVersion, string defaultString) {
      var packageSet = new Dictionary<string, string> {
        { packageName, packageVersion }
      };

      gmpmCreatePackageFileMethod.Invoke(null, new object[] { packageFile, packageSet, defaultString });
    }

    /// <summary>
    /// Returns true only when the platform's node binary exists under _nodeRoot/node and node
    /// --version exits with 0; unsupported platforms write a console message and throw
    /// NotImplementedException.
    /// </summary>
    public static bool ValidateNodeCache(string _nodeRoot)
    {
      // Make sure the node exe exists
      string nodePath = null;
      switch(global::Core.CoreOS.System.Platform.OSType)
      {
        case (global::Core.CoreOS.System.Platform.Windows):
          nodePath = System.IO.Path.Combine(_nodeRoot, "node", "node.exe");
          break;
        case (global::Core.CoreOS.System.Platform.Linux):
          nodePath = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          break;
        case (global::Core.CoreOS.System.Platform.MacOS):
          nodePath = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          break;
        default:
          Console.WriteLine("GMPM is not supported for this OS type");
          throw new NotImplementedException();
      }

      // Make sure the node exe is ready to use
      if (!string.IsNullOrWhiteSpace(nodePath) && System.IO.File.Exists(nodePath))
      {
        // The same process object is run again after chmod below, so the retry repeats exactly
        // this version check.
        var nodeProcess = new CmdProcess(nodePath, "--version", eOutputStream.StdOut, true);
        int exitCode = nodeProcess.Run();

        // If this works it is all set
        if (exitCode == 0)
        {
          return true;
        }
        
        // if this fails on Mac or Linux try setting the executable permission
        if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.System.Platform.Windows)
        {
          // Adds execute permission on Linux and macOS; the chmod exit code is ignored, and only
          // the rerun version check decides the result.
          var chModProcess = new CmdProcess("chmod", $"+x \"{nodePath}\"");
          chModProcess.Run();

          exitCode = nodeProcess.Run();
          if (exitCode == 0)
          {
            return true;
          }
        }
        
        return false;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Builds the npm command string with its quoting already applied: the double-quoted npm.cmd
    /// path on Windows, and on Linux and macOS two single-quoted paths that run npm-cli.js through
    /// the cached node binary.
    /// </summary>
    public static string GetCacheNPMPath(string _nodeRoot)
    {
      var OSType = global::Core.CoreOS.System.Platform.OSType;
      switch(OSType)
      {
        case global::Core.CoreOS.System.Platform.Windows:
          var npmPathWin = System.IO.Path.Combine(_nodeRoot, "node", "npm.cmd");
          return '"' + npmPathWin + '"';

        case global::Core.CoreOS.System.Platform.Linux:
        {
          var nodePathLinux = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          var npmPathLinux = System.IO.Path.Combine(_nodeRoot, "node", "lib", "node_modules", "npm", "bin", "npm-cli.js");
          // For a root of /r this yields '/r/node/bin/node'
          // '/r/node/lib/node_modules/npm/bin/npm-cli.js'.
          return $@"'{nodePathLinux}' '{npmPathLinux}'";
        }

        case global::Core.CoreOS.System.Platform.MacOS:
        {
          var nodePathOSX = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          var npmPathOSX = System.IO.Path.Combine(_nodeRoot, "node", "lib", "node_modules", "npm", "bin", "npm-cli.js");
          return $@"'{nodePathOSX}' '{npmPathOSX}'";
        }
      }
      // Reached only when OSType matched none of the three cases, since each case returns.
      Console.WriteLine("GMPM is not supported for this OS type");
      throw new NotImplementedException();
    }

    /// <summary>
    /// Quotes the node binary path with double quotes on Windows and single quotes elsewhere, e.g.
    /// '/r/node/bin/node' for a root of /r, the same style as GetCacheNPMPath.
    /// </summary>
    public static string GetCacheNodePath(string _nodeRoot)
    {
      var OSType = global::Core.CoreOS.System.Platform.OSType;
      switch(OSType)
      {
        case global::Core.CoreOS.System.Platform.Windows:
          var nodePathWin = System.IO.Path.Combine(_nodeRoot, "node", "node.exe");
          return '"' + nodePathWin + '"';

        case global::Core.CoreOS.System.Platform.Linux:
          var nodePathLinux = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          return '\'' + nodePathLinux + '\'';

        case global::Core.CoreOS.System.Platform.MacOS:
          var nodePathOSX = System.IO.Path.Combine(_nodeRoot, "node", "bin", "node");
          return '\'' + nodePathOSX + '\'';
      }
      Console.WriteLine("GMPM is not supported for this OS type");
      throw new NotImplementedException();
    }

    /// <summary>
    /// Takes the node archive from the folder of the ${gmpm_path} file and extracts it into
    /// _destDir; the outcome arrives through ZipUtil's result callback and is mapped to a
    /// GMPMResult.
    /// </summary>
    private static void ExtractNodePackage(string _destDir, Action<GMPMResult> _onComplete = null, Action<float> _progress = null)
    {
      var path = MacroExpansion.Expand("${gmpm_path}");
      var dir = Path.GetDirectoryName(path);
      // The archive file name is fixed; only its folder follows the gmpm_path macro.
      var filename = Path.Combine(dir, "node-v18.17.1.zip");

      ZipUtil.ExtractAsync(filename,
                                       _destDir,
                                       new ZipUtil.ResultCallback( (bool _success, string _errorMsg) =>
                                       {
                                         Log.WriteLine(eLog.ConsoleOnly, "Extract Complete:success={0}", _success);
                                         if(_success == false)
                                         {
                                           _onComplete?.Invoke(new GMPMResult(false, _errorMsg, GMPMFailReason.UnableToExtractNpm));
                                         }
                                         else
                                         {
                                           _onComplete?.Invoke(new GMPMResult(true, "", GMPMFailReason.None));
                                         }
                                       }),
                                       new ZipUtil.ProgressCallback((int _percentComplete) =>
                                       {
                                         // Converts a percentage to a fraction scaled by 0.8, e.g.
                                         // 50 gives 50 × 0.01 × 0.8 = 0.4, and 100 percent maps to
                                         // 0.8.
                                         _progress?.Invoke(_percentComplete * 0.01f * 0.8f);
                                       }),
                                       ZipUtil.ArchiveType.SevenZip );
    }
  }

  /// <summary>
  /// Adapts GmpmBindings results to the package manager's handler interface, mostly by turning JSON
  /// strings and raw dictionaries into that interface's types.
  /// </summary>
  public class GmpmPackageHandler : PackageManager.IPackageHandler
  {
    /// <summary>
    /// Static, so the one-install-at-a-time guard holds across every handler instance.
    /// </summary>
    private static bool Updating = false;
    /// <summary>
    /// Holds the latest install's return code; it is reset to 0 before each install and read once
    /// that install finishes.
    /// </summary>
    private static int packageManagerExitCode;

    public string GetInstalledPackageJsonFile(string sourceInstallDir, string scopedPackageName)
    {
      return GmpmBindings.GetInstalledPackageJsonFile(sourceInstallDir, scopedPackageName);
    }

    public IReadOnlyList<PackageManager.GetInstalledDependencyResult> GetInstalledPackageDependencies(string packagesInstallDir, List<string> packageNames)
    {
      // Turns the name-to-dependencies dictionary into one result per installed package, parsing
      // each key and each dependency string with PackageName.Parse.
      return GmpmBindings.GetInstalledPackageDependencies(packagesInstallDir, packageNames)
              .Select(kvp =>
              {
                var packageName = PackageManager.PackageName.Parse(kvp.Key);
                var dependencies = kvp.Value.Select(PackageManager.PackageName.Parse).ToList();
                return new PackageManager.GetInstalledDependencyResult(packageName, dependencies);
              }).ToList();
    }

    public Dictionary<string, string> GetInstalledPackageDependencyTreeRoots(string _packagesInstallDir)
    {
      return GmpmBindings.GetInstalledPackageDependencyTreeRoots(_packagesInstallDir);
    }

    public async Task<IReadOnlyList<PackageManager.PackageInfo>> GetAvailablePackages(string _packageRemote, string _packagesPath, string _username, string _password)
    {
      // Only the dictionary values are used, each one a JSON string given to FromJson; any entry
      // for which FromJson yields null is dropped by OfType.
      return (await GmpmBindings.GetAvailablePackages(_packageRemote, _packagesPath, _username??string.Empty, _password??string.Empty))
        .Values
        .Select(PackageManager.PackageInfo.FromJson)
        .OfType<PackageManager.PackageInfo>()
        .ToList();

    }

    public async Task<IReadOnlyList<Semver.SemVersion>> GetPackageVersions(string _packageRemote, string _packageName, string _username, string _password)
    {
      // Credentials are passed as given because GmpmBindings.GetPackageVersions already turns null
      // into empty strings.
      List<string> versions = await GmpmBindings.GetPackageVersions(_packageRemote, _packageName, _username, _password);
      // A null list from the reflected call becomes an empty list, so callers receive an empty
      // list rather than null.
      if(versions == null)
      {
        return new List<Semver.SemVersion>();
      }
      else
      {
        // Strict parsing needs a full major.minor.patch form, so a string such as 1.2 maps to null
        // and is filtered out by OfType.
        return versions.Select(v => Semver.SemVersion.TryParse(v, Semver.SemVersionStyles.Strict, out var semver) ? semver : null)
          .OfType<Semver.SemVersion>()
          .ToList();
      }
    }

    public Task<string> GetPackageVersionsInfo(string _packageRemote, string _packageName, string _username, string _password)
    {
      return GmpmBindings.GetPackageVersionsInfo(_packageRemote, _packageName, _username, _password);
    }

    public int InvokeGMPMRunUninstallProcess(string _packageToUninstall, string _packagesInstallDir, bool removeDependencies)
    {
      return GmpmBindings.InvokeGMPMRunUninstallProcess(_packageToUninstall, _packagesInstallDir, removeDependencies);
    }

    /// <summary>
    /// First asks for the exact version's metadata; if that throws, it loads the full versions
    /// document and looks the version up by key.
    /// </summary>
    public async Task<PackageManager.PackageInfo> GetPackageInfo(string _packageRemote, string _packageName, string _version, string _username, string _password)
    {
      try
      {
        return PackageManager.PackageInfo.FromJson(await GmpmBindings.GetPackageInfo(_packageRemote, _packageName, _version, _username??string.Empty, _password??string.Empty));
      }
      catch(Exception e) {
        _ = e;

        // Support for failed version-search syntax such as
        // "~1.2" being rejected by the metadata endpoint. If we
        // cannot find a package to install, gracefully fall back
        // to using all of the versions.
        dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(await GetPackageVersionsInfo(_packageRemote, _packageName, _username, _password));
        // Converts the versions object to a dictionary keyed by version string, e.g. "1.2.0",
        // whose values are turned back into JSON text through ToString below.
        var versions = ((Dictionary<string, object>) obj.versions.ToObject<Dictionary<string, object>>());

        // An entry that serialises to an empty string yields null; a key that is absent throws
        // instead.
        if (versions.TryGetValue(_version, out var packageInfoObj)) {
          var packageInfoStr = packageInfoObj.ToString();
          if (string.IsNullOrEmpty(packageInfoStr)) return null;
          return PackageManager.PackageInfo.FromJson(packageInfoStr);
        }
        else {
          throw new Exception("No matching version found");
        }
      }
    }

    public async Task<PackageManager.PackageInstallResult> InstallPackage(PackageManager.PackageName _packageName, Semver.SemVersion _packageVersion, string _packagesInstallDir, string _packageRemote, string _username, string _password)
    {
      // Prepares a fresh package.json in a per-package temp folder, writes the single requested
      // name and version into it, runs the install, and maps the outcome to the interface's result
      // type.
      var packageFile = GetTempInstallPath(_packageName.ScopedName);
      GmpmBindings.CreatePackageFile(packageFile, _packageName.ScopedName, _packageVersion.ToString(), "default");
      var result = await InvokeGMPMRunInstallProcess(packageFile, _packagesInstallDir, _packageRemote, _username, _password);
      return result.ToPackageInstallResult();
    }

    /// <summary>
    /// Creates the folder if it is absent and removes any stale package.json, then returns the
    /// path, e.g. &lt;temp&gt;/…/PackageInstalls/&lt;scopedName&gt;/package.json.
    /// </summary>
    static string GetTempInstallPath(string _subFolder)
    {
      // output folder
      var packageFolder = Path.Combine(Path.GetTempPath(), "GameMaker", "PackageInstalls", _subFolder);
      Directory.CreateDirectory(packageFolder);

      // output file
      var outputFile = Path.Combine(packageFolder, "package.json");

      // gmpm has no option to overwrite, so always delete the target file first
      if (File.Exists(outputFile)) {
        File.Delete(outputFile);
      }

      return outputFile;
    }

    private async Task<GMPMResult> InvokeGMPMRunInstallProcess(string _packagesFile, string _packagesInstallDir, string _packageRemote, string _username, string _password)
    {
      // A second install started while one is still running returns InvokeMultiple at once and
      // leaves its package file untouched.
      if (Updating)
      {
        return new GMPMResult(false, "", GMPMFailReason.InvokeMultiple);
      }

      // The three argument checks run in order, and the first blank value decides the failure
      // reason; none of them sets Updating, so rejected calls leave the guard clear.
      if (string.IsNullOrWhiteSpace(_packagesFile))
      {
        return new GMPMResult(false, "", GMPMFailReason.InvalidPackagesFile);
      }

      if (string.IsNullOrWhiteSpace(_packagesInstallDir))
      {
        return new GMPMResult(false, "", GMPMFailReason.InvalidInstallDir);
      }

      if (string.IsNullOrWhiteSpace(_packageRemote))
      {
        return new GMPMResult(false, "", GMPMFailReason.InvalidRemote);
      }

      // Set only after validation passes, and cleared after the awaited call whether it returned
      // or threw, because the catch below absorbs the exception.
      Updating = true;
      // Reset before each install; an exception thrown by the package manager is tracked
      // separately and reported as failure.
      packageManagerExitCode = 0;
      bool installThrew = false;

      var sw = Stopwatch.StartNew();
      try
      {
        packageManagerExitCode = await GmpmBindings.InvokeGMPMRunInstallProcess(_packagesFile, _packagesInstallDir, _packageRemote, _username, _password);
      }
      catch(Exception e)
      {
        // The exception is logged, along with any inner exception, such as the one reflection
        // wraps around an error thrown synchronously by the invoked method, and becomes a failure
        // result instead of being rethrown.
        installThrew = true;
        Log.WriteLine(eLog.ConsoleOnly, "GMPM:RunInstallProcess failed: {0}", e.Message);
        if (e.InnerException != null)
        {
          Log.WriteLine(eLog.ConsoleOnly, "InnerException : {0}", e.InnerException.Message);
          Log.WriteLine(eLog.ConsoleOnly, e.InnerException.StackTrace.ToString());
        }
      }
      sw.Stop();
      var elapsedMilliseconds = sw.ElapsedMilliseconds;

      Console.WriteLine($"GMPM:RunInstallProcess: ms:{elapsedMilliseconds}");
      // Cleared before the file deletion, so an exception from File.Delete cannot leave the guard
      // set.
      Updating = false;

      // no matter what happens, always attempt to delete the packages file
      File.Delete(_packagesFile);

      // handling the exit code is now the responsibility of the caller
      return packageManagerExitCode == 0 && !installThrew ?
        new GMPMResult(true, "", GMPMFailReason.None) :
        new GMPMResult(false, "", GMPMFailReason.GmpmFailed, packageManagerExitCode);
    }
  }

  /// <summary>
  /// Preference object holding custom npm and node paths; constructing it also starts the package
  /// manager once the feature is allowed.
  /// </summary>
  public class GmpmPreferences
  {
    /// <summary>
    /// Prefix shared by the preference ids, giving machine.PackageMan.npmPath and
    /// machine.PackageMan.nodePath.
    /// </summary>
    public const string PMPredIdPrefix = "machine.PackageMan.";
    public const string NPMPathId = PMPredIdPrefix + "npmPath";
    public const string NodePathId = PMPredIdPrefix + "nodePath";

    static string nodeRootPath;
    /// <summary>
    /// Static, so across all instances only the first InitGMPM call that finds the feature allowed
    /// does any work, even if that attempt then fails.
    /// </summary>
    static bool GMPM_PrefsInitialised = false;

    public string npmPath { get; set; } = "";
    public string nodePath { get; set; } = "";

    /// <summary>
    /// If the feature is not yet allowed, InitGMPM is registered to run on every licence change;
    /// the static flag turns every run after the first allowed one into a no-op.
    /// </summary>
    public GmpmPreferences() {
      if (IDE.PackageManager_FeatureAllowed) {
        InitGMPM();
      }
      else {
        IDE.OnLicenseChanged.DoEveryTime(() => {
          InitGMPM();
        });
      }
    }

    public void InitGMPM() {
      if (IDE.PackageManager_FeatureAllowed && !GMPM_PrefsInitialised)
      {
        // Set before loading, so a failed assembly load or initialisation is not retried on later
        // licence changes.
        GMPM_PrefsInitialised = true;
        GmpmBindings.LoadGMPMAssembly(MacroExpansion.Expand("${gmpm_path}"));
        if (!GmpmBindings.gmpmAssemblyLoaded) return;

        // The node cache lives in a node folder under the user directory, so on Linux and macOS
        // the binary ends up at <user dir>/node/node/bin/node.
        nodeRootPath = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "node");
        // npmPath and nodePath are read as they stand at this moment; both must be non-empty for
        // initialisation to use them instead of the cache.
        GmpmBindings.InitialiseGMPMWithNPM(nodeRootPath, npmPath, nodePath, result =>
        {
          if (!result.success) {
            PackageManager.PackageMan.ProcessGMPMResultFailure(result.ToPackageInstallResult());
            return;
          }

          // The handler is installed only on success; a failure is converted and passed to the
          // package manager's failure processing instead.
          PackageManager.PackageMan.PackageHandler = new GmpmPackageHandler();
          return;
        });
      }
    }
  }
}
