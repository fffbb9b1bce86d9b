/*
 * Parses command-line arguments into static settings, builds a package client (an NPMClient in
 * every case here) and dispatches one of four modes to it: publish, unpublish, install or
 * uninstall. It returns that client's result as the exit code. The same static state also serves
 * as an in-process API: a host calls InitWithNPM to create the client, optionally SetGMAuth, and
 * then the install and query methods, which all forward to currentClient. Credentials come in from
 * options or setters, and EnsureGMCredentials completes them lazily before each install or
 * registry query. Helpers at the end read package list files, fill placeholders in package files
 * and copy directory trees.
 */
using Mono.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using gmpm.PackageClients;

namespace gmpm;

public struct PackageAndVersion
{
    public string ScopedName { get; set; }
    public string Version { get; set; }

    /// <summary>
    /// Boxes both values and defers to the object override, so the result is the same name-only
    /// comparison.
    /// </summary>
    public bool Equals(PackageAndVersion other)
    {
        return Object.Equals(other, this);
    }

    public override bool Equals(object? obj)
    {
        // The GetType check rejects boxed values of any other type, so comparing with a plain
        // string name returns false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        PackageAndVersion pav = (PackageAndVersion)obj;
        return pav.ScopedName.Equals(ScopedName);
    }

    public static bool operator ==(PackageAndVersion c1, PackageAndVersion c2)
    {
        return c1.Equals(c2);
    }

    public static bool operator !=(PackageAndVersion c1, PackageAndVersion c2)
    {
        return !c1.Equals(c2);
    }

    /// <summary>
    /// Hashes only the name, matching Equals, so the struct works by name both as a dictionary key
    /// and in List.Contains.
    /// </summary>
    public override int GetHashCode()
    {
        return ScopedName.GetHashCode();
    }

    /// <summary>
    /// Produces "name@version"; the dictionary-returning methods below use this string as key and
    /// list item.
    /// </summary>
    public override string ToString() { return ScopedName + "@" + Version; }
}

class Program
{
    /// <summary>
    /// Where packages are installed and uninstalled. When no option sets it,
    /// ParseCommandLineOptions derives a default from InputFile.
    /// </summary>
    public static string InstallPath { get; set; } = string.Empty;
    /// <summary>
    /// The first positional argument, handed to the client as the package or list file for the
    /// chosen mode.
    /// </summary>
    public static string InputFile { get; set; } = string.Empty;
    enum GMPMMode
    {
        Publish,
        Unpublish,
        Install,
        Uninstall,
    }
    /// <summary>
    /// Install is the default, so running with only a path installs; when several mode flags are
    /// given, the last one wins.
    /// </summary>
    static GMPMMode Mode { get; set; } = GMPMMode.Install;
    enum PackageClientType
    {
        NPM,
    }

    const string DEFAULT_INSTALL_FOLDER = ".gmpm";
    static PackageClientType ClientType { get; set; } = PackageClientType.NPM;
    public static string Registry { get; set; } = "";
    /// <summary>
    /// Arguments left over after global, client and mode parsing, in that order.
    /// RewritePackageFileWithParams reads them as placeholder values.
    /// </summary>
    static List<string> AdditionalArgs { get; set; } = new List<string>();
    /// <summary>
    /// UserName and Password go unchanged to every registry call and stay empty unless given.
    /// </summary>
    public static string UserName { get; set; } = string.Empty;
    public static string Password { get; set; } = string.Empty;
    public static bool Force { get; set; } = false;
    /// <summary>
    /// Stays true unless --allow-install-scripts is passed, and that option is only parsed in
    /// install mode.
    /// </summary>
    public static bool IgnoreInstallScripts { get; set; } = true;

    public static string VersionOrTag { get; set; } = string.Empty;

    static int Verbosity { get; set; } = 0;

    /// <summary>
    /// Each -v raises Verbosity by one, and any level above zero makes this true.
    /// </summary>
    static bool CompileVerbose { get { return Verbosity > 0; } }
    public static bool RemoveDependenciesOnUninstall { get; set; } = false;

    /// <summary>
    /// Credentials for license-validated registries. Values from options or callers take priority,
    /// and EnsureGMCredentials fills them from GMAuthEndpoint only when all three are empty.
    /// </summary>
    public static string? GMToken { get; set; } = null;
    public static string? DeviceId { get; set; } = null;
    public static string? Email { get; set; } = null;
    public static string? GMAuthEndpoint { get; set; } = null;
    public static string? GMAuthSessionToken { get; set; } = null;
    /// <summary>
    /// Set once a fetch from GMAuthEndpoint has been attempted, so the endpoint is called at most
    /// once until SetGMAuth resets it.
    /// </summary>
    private static bool gmCredentialsFetched = false;

    /// <summary>
    /// Global options, parsed before anything else. Parse returns the arguments it did not
    /// recognise, and those go on to the client and then to the mode options. Names ending in "="
    /// take a value. --help prints usage and ends the process.
    /// </summary>
    static OptionSet options = new OptionSet ()
       .Add ("?|help",                   "display help usage", p => { ShowHelpAndQuit(); })
       .Add ("v|verbose",                "verbosity level", p => { Verbosity++; })
       .Add ("of=|output-folder=",       "set install path for the packages", p => {InstallPath = p; })
       .Add ("p|publish",                "runs gmpm in publish mode", p => { Mode = GMPMMode.Publish; })
       .Add ("up|unpublish",             "runs gmpm in unpublish mode", p => { Mode = GMPMMode.Unpublish; })
       .Add ("i|install",                "runs gmpm in install mode", p => { Mode = GMPMMode.Install; })
       .Add ("u|uninstall",              "runs gmpm in uninstall mode", p => { Mode = GMPMMode.Uninstall; })
       .Add ("c=|client=",               "client to use (npm, conan)", p => { ClientType = ParsePackageClient(p); })
       .Add ("reg=|release-registry=",   "release registry URI", r =>{Registry = r;})
       .Add ("f|force",                  "force certain commands", f =>{ Force = true;})
       .Add ("username=",                "registry username for login if required", r =>{UserName = r;})
       .Add ("password=",                "registry password for login if required", r =>{Password = r;})
       .Add ("gm-token=",    "GM access token (JWT) for license-validated registries", r => {GMToken = r;})
       .Add ("device-id=",   "GameMaker device ID for license-validated registries", r => {DeviceId = r;})
       .Add ("gm-email=",    "GameMaker account email for license-validated registries", r => {Email = r;})
       .Add ("gm-auth-endpoint=",    "auth endpoint to capture the logged-in IDE user's GM token/device id/email", r => {GMAuthEndpoint = r;})
       .Add ("gm-auth-session=",     "session token used to authorise the gm-auth-endpoint call", r => {GMAuthSessionToken = r;})
    ;

    /// <summary>
    /// Options that apply to one mode only. They are parsed after the mode is known, so a mode flag
    /// may appear anywhere among the global options. Publish has no entry and gets no extra
    /// parsing.
    /// </summary>
    static Dictionary<GMPMMode, OptionSet> modeOptions = new ()
    {
        {GMPMMode.Install, new OptionSet ()
            .Add ("allow-install-scripts",      "allow install scripts", r =>{IgnoreInstallScripts = false;})
        },
        {GMPMMode.Unpublish, new OptionSet ()
            .Add ("uv=|unpublish-version=",     "(Required) version or tag for unpublishing a package", p => {VersionOrTag = p; })
        },
        {GMPMMode.Uninstall, new OptionSet ()
            .Add ("remove-dependencies",      "recursively remove dependencies of the uninstalled package", r =>{RemoveDependenciesOnUninstall = true;})
        },
    };

    /// <summary>
    /// The active backend, assigned by Main or InitWithNPM. The Run* methods and
    /// GetInstalledPackageJsonFile use it without a null check, so one of those two must run first.
    /// </summary>
    static private PackageClient? currentClient;
    static  async Task<int> Main(string[] args)
    {
        // Runs first so InputFile, InstallPath, Mode and ClientType are set before the client is
        // built. It may end the process through ShowHelpAndQuit.
        AdditionalArgs = ParseCommandLineOptions(args);

        //Set the client
        if (ClientType == PackageClientType.NPM)
        {
            currentClient = new PackageClients.NPMClient();
        }
        else
        {
            currentClient = new PackageClients.NPMClient();
        }

        //Parse the package client specific options
        AdditionalArgs = currentClient.ParseCommandLineOptions(AdditionalArgs.ToArray());

        // Runs after the client has taken its own options, so only the client's leftovers are
        // checked against the current mode's set.
        if (modeOptions.ContainsKey(Mode))
        {
            AdditionalArgs = modeOptions[Mode].Parse(AdditionalArgs.ToArray());
        }

        int r = 0;
        string runStr = "";
        switch (Mode)
        {
            case GMPMMode.Publish:
                r = await RunPublishProcess(InputFile, Registry, UserName, Password);
                runStr = "publish";
                break;
            case GMPMMode.Unpublish:
                // An empty VersionOrTag prints help and exits with code 0, so the unpublish call
                // is never reached without one.
                if (string.IsNullOrEmpty(VersionOrTag))
                {
                    gmutils.Log.WriteError("Version or Tag is required to unpublish a package" );
                    ShowHelpAndQuit();
                }
                r = await RunUnpublishProcess(InputFile, Registry, VersionOrTag, UserName, Password, Force);
                runStr = "unpublish";
                break;
            case GMPMMode.Install:
                // Install also passes a GM token and device id, which RunInstallProcess completes
                // from captured credentials when they are empty.
                r = await RunInstallProcess(InputFile, InstallPath, Registry, UserName, Password, GMToken, DeviceId);
                runStr = "install";
                break;
            case GMPMMode.Uninstall:
                r = RunUninstallProcess(InputFile, InstallPath, RemoveDependenciesOnUninstall);
                runStr = "uninstall";
                break;
        }

        // Logged for every mode; r becomes the process exit code.
        gmutils.Log.WriteLine("GMPM {0} completed with exit code: {1}", runStr, r);


        return r;
    }

    /// <summary>
    /// In-process alternative to Main. It shuts down any previous client, sets the static npm and
    /// node executable paths used by NPMClient, routes log output to the given callbacks and
    /// creates a fresh client. It always returns 0.
    /// </summary>
    static public int InitWithNPM(string npmPath = "npm", string nodePath = "node", Action<string>? _outWrite = null, Action<string>? _errWrite = null)
    {
        if (currentClient != null)
        {
            currentClient.Shutdown();
        }
        // Set before the client is constructed, so the new NPMClient runs with these paths.
        NPMClient.NPMPath = npmPath;
        NPMClient.NodePath = nodePath;

        gmutils.Log.SetOutputs(_outWrite, _errWrite);

        currentClient = new NPMClient();
        gmutils.Log.WriteLine("Initialised GMPM with NPM Backend");
        return 0;
    }

    /// <summary>
    /// Sets the auth endpoint (and optional session token) used to capture GM credentials
    /// from the logged-in IDE user, and clears any credentials captured or supplied before.
    /// </summary>
    public static void SetGMAuth(string endpoint, string? sessionToken = null)
    {
        GMAuthEndpoint = endpoint;
        GMAuthSessionToken = sessionToken;
        gmCredentialsFetched = false;
        GMToken = null;
        DeviceId = null;
        Email = null;
    }

    /// <summary>
    /// Fills GMToken, DeviceId and Email from GMAuthEndpoint. It does nothing when any of the three
    /// is already set, when no endpoint is configured, or when a fetch has already been tried, and
    /// it keeps only the fetched values that are non-empty.
    /// </summary>
    private static async Task EnsureGMCredentials()
    {
        if (!string.IsNullOrEmpty(GMToken) || !string.IsNullOrEmpty(DeviceId) || !string.IsNullOrEmpty(Email)) return;
        if (string.IsNullOrEmpty(GMAuthEndpoint) || gmCredentialsFetched) return;
        // Set before the await, so a fetch that returns nothing, or a second caller arriving
        // during the fetch, does not trigger another request.
        gmCredentialsFetched = true;
        var (token, deviceId, email) = await NPMClient.FetchGMCredentials(GMAuthEndpoint, GMAuthSessionToken);
        if (!string.IsNullOrEmpty(token)) GMToken = token;
        if (!string.IsNullOrEmpty(deviceId)) DeviceId = deviceId;
        if (!string.IsNullOrEmpty(email)) Email = email;
        if (string.IsNullOrEmpty(GMToken) && string.IsNullOrEmpty(DeviceId) && string.IsNullOrEmpty(Email))
        {
            gmutils.Log.WriteLine("Could not capture GM credentials from the logged-in IDE user; proceeding without them");
        }
    }
    static async public Task<int> RunInstallProcess(string packageFile, string packagesInstallDir, string packageRemote, string username, string password, string? gmToken = null, string? deviceId = null)
    {
        // Creates the install directory up front; CreateDirectory also creates any missing parent
        // folders.
        if (!Directory.Exists(packagesInstallDir)) Directory.CreateDirectory(packagesInstallDir);
        await EnsureGMCredentials();
        // Explicit params win; fall back to capture.
        if (string.IsNullOrEmpty(gmToken)) gmToken = GMToken;
        if (string.IsNullOrEmpty(deviceId)) deviceId = DeviceId;
        // Email always comes from the static value, since the method has no parameter for it.
        return await currentClient.Install(packageFile, packagesInstallDir, packageRemote, username, password, gmToken, deviceId, Email);
    }

    static public int RunUninstallProcess(string packageToUninstall, string packagesInstallDir, bool removeDependencies)
    {
        // Forwards straight to the client with no credential capture; publish and unpublish below
        // do the same.
        return currentClient.Uninstall(packageToUninstall, packagesInstallDir, removeDependencies);
    }

    static async public Task<int> RunPublishProcess(string packageOrListFile, string registry, string username, string password)
    {
        return await currentClient.Publish(packageOrListFile, registry, username, password);
    }

    static async public Task<int> RunUnpublishProcess(string packageOrListFile, string registry, string versionOrTag, string username, string password, bool force)
    {
        return await currentClient.Unpublish(packageOrListFile, registry, versionOrTag, username, password, force);
    }

    /// <summary>
    /// Every registry query below follows one pattern: return null when no client is set, complete
    /// credentials, let explicit gmToken and deviceId win over captured ones, then forward to the
    /// client with the static Email.
    /// </summary>
    static async public Task<List<string>?> GetPackageVersions(string registryUrl, string packageName, string username, string password, string? gmToken = null, string? deviceId = null)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return null;
        }
        await EnsureGMCredentials();
        if (string.IsNullOrEmpty(gmToken)) gmToken = GMToken;
        if (string.IsNullOrEmpty(deviceId)) deviceId = DeviceId;
        return await currentClient.GetAllPackageVersions(registryUrl, packageName, username, password, gmToken, deviceId, Email);
    }

    static async public Task<Dictionary<string, string>?> GetAvailablePackages(string registryUrl, string registryPackagesUrlPath, string username, string password, string? gmToken = null, string? deviceId = null)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return null;
        }
        await EnsureGMCredentials();
        if (string.IsNullOrEmpty(gmToken)) gmToken = GMToken;
        if (string.IsNullOrEmpty(deviceId)) deviceId = DeviceId;
        return await currentClient.GetAllAvailablePackages(registryUrl, registryPackagesUrlPath, username, password, gmToken, deviceId, Email);
    }

    static async public Task<string?> GetPackageInfo(string registryUrl, string packageName, string version, string username, string password, string? gmToken = null, string? deviceId = null)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return null;
        }
        await EnsureGMCredentials();
        if (string.IsNullOrEmpty(gmToken)) gmToken = GMToken;
        if (string.IsNullOrEmpty(deviceId)) deviceId = DeviceId;
        return await currentClient.GetPackageInfo(registryUrl, packageName, version, username, password, gmToken, deviceId, Email);
    }

    static async public Task<string?> GetPackageVersionsInfo(string registryUrl, string packageName, string username, string password, string? gmToken = null, string? deviceId = null)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return null;
        }
        await EnsureGMCredentials();
        if (string.IsNullOrEmpty(gmToken)) gmToken = GMToken;
        if (string.IsNullOrEmpty(deviceId)) deviceId = DeviceId;
        return await currentClient.GetPackageVersionsInfo(registryUrl, packageName, username, password, gmToken, deviceId, Email);
    }

    static public string? GetInstalledPackageJsonFile(string installRoot, string scopedPackageName)
    {
        return currentClient.GetInstalledPackageJsonFile(installRoot, scopedPackageName);
    }

    /// <summary>
    /// Maps each requested name to the installed version the client reports. Names with no
    /// installed version are left out, and an empty dictionary comes back when no client is set. A
    /// name repeated in packageNames makes Dictionary.Add throw.
    /// </summary>
    static public Dictionary<string, string> GetInstalledPackageVersions(string installRoot, List<string> packageNames)
    {
        Dictionary<string, string> packageVersions = new Dictionary<string, string>();
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return packageVersions;
        }
        foreach (string packageName in packageNames)
        {
            string? version = currentClient.GetInstalledPackageVersion(installRoot, packageName);
            if (version != null)
            {
                packageVersions.Add(packageName, version!);
            }
        }
        return packageVersions;
    }

    static public Dictionary<string, List<string>> GetInstalledPackageDependencies(string installRoot, List<string> packageNames)
    {
        Dictionary<string, List<string>> packageVersions = new Dictionary<string, List<string>>();
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return packageVersions;
        }
        foreach (string packageName in packageNames)
        {
            // Unlike GetInstalledPackageVersions, every name gets an entry. A name with no
            // installed version produces the key "name@", because a null version concatenates as
            // empty.
            string? version = currentClient.GetInstalledPackageVersion(installRoot, packageName);
            PackageAndVersion pav = new PackageAndVersion { ScopedName = packageName, Version = version! };
            List<PackageAndVersion> deps = currentClient.GetInstalledPackageDependencies(installRoot, pav);
            packageVersions.Add(pav.ToString(), deps.Select(dep => dep.ToString()).ToList());
        }
        return packageVersions;

    }

    /// <summary>
    /// Turns the client's full dependency map into strings, with keys and list items both in
    /// "name@version" form.
    /// </summary>
    static public Dictionary<string, List<string>> GetAllInstalledPackageDependencies(string installRoot)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return new Dictionary<string, List<string>>();
        }
        return new Dictionary<string, List<string>>(currentClient.GetAllInstalledPackageDependencies(installRoot).Select(kvp =>
        {
            List<string> dependencies = kvp.Value.Select(ver => ver.ToString()).ToList();
            return new KeyValuePair<string, List<string>>(kvp.Key.ToString(), dependencies);
        }));
    }

    /// <summary>
    /// Returns name to version for every installed package that no other installed package lists as
    /// a dependency.
    /// </summary>
    static public Dictionary<string, string> GetAllInstalledPackageDependencyTreeRoots(string installRoot)
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return new Dictionary<string, string>();
        }
        //Gets the root nodes of the dependency tree
        var deps = currentClient.GetAllInstalledPackageDependencies(installRoot);

        // Works on a copy, so removing entries does not disturb the dictionary being iterated.
        var trees = new Dictionary<PackageAndVersion, List<PackageAndVersion>>(deps);

        //All the root nodes are the ones that are never referenced in other dependency lists
        foreach (var dep in deps)
        {
            foreach (var otherDep in deps)
            {
                // List.Contains uses the name-only Equals, so a dependency on any version of a
                // package removes it. Example: A -> [B], B -> [C], C -> [] removes B and C,
                // leaving A as the only root. The dep.Key check ignores a package that lists
                // itself, while two packages that list each other are both removed.
                if (trees.ContainsKey(otherDep.Key) && dep.Key != otherDep.Key && dep.Value.Contains(otherDep.Key))
                {
                    trees.Remove(otherDep.Key);
                }
            }
        }

        Dictionary<string, string> treeRoots = new Dictionary<string, string>();
        foreach (var tree in trees)
        {
            // Names are unique here, because the dictionary hashes and compares PackageAndVersion
            // by name.
            treeRoots.Add(tree.Key.ScopedName, tree.Key.Version);
        }
        return treeRoots;
    }

    /// <summary>
    /// Asks the client for the text of a project package file that lists the given names and
    /// versions, then replaces tempPackageFile with that text. When no client is set, it only logs.
    /// </summary>
    static public void CreatePackageFile(string tempPackageFile, Dictionary<string, string> packageNamesToVersion, string packageName = "default")
    {
        if (currentClient == null)
        {
            gmutils.Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
            return;
        }
        string projectPackageContent = currentClient.CreateProjectPackageFile(packageNamesToVersion, packageName);
        if (File.Exists(tempPackageFile))
        {
            File.Delete(tempPackageFile);
        }
        File.WriteAllText(tempPackageFile, projectPackageContent);
    }
    /// <summary>
    /// Every value, including unknown names, maps to NPM.
    /// </summary>
    static PackageClientType ParsePackageClient(string p)
    {
        if (p == "npm")
        {
            return PackageClientType.NPM;
        }
        return PackageClientType.NPM;
    }

    /// <summary>
    /// Runs the global options over args. The first unrecognised argument becomes InputFile, and
    /// the rest are returned for the client and mode parsers.
    /// </summary>
    static private List<string> ParseCommandLineOptions(string[] args)
    {
        List<string> additionalArgs = options.Parse (args);
        if (additionalArgs.Count > 0)
        {
            InputFile = additionalArgs[0];
            additionalArgs.RemoveAt(0);
        }

        // A missing input path always shows help and exits with code 0.
        if (string.IsNullOrEmpty(InputFile))
        {
            ShowHelpAndQuit();
        }

        if (string.IsNullOrEmpty(InstallPath))
        {
            // Example: InputFile "proj/packages.json" gives "proj/.gmpm". A bare file name has an
            // empty directory part, giving ".gmpm" relative to the working directory.
            InstallPath = Path.Combine(Path.GetDirectoryName(InputFile)!, DEFAULT_INSTALL_FOLDER);
        }

        return additionalArgs;
    }

    /// <summary>
    /// Prints the global options, the NPM client options and each mode's options, then ends the
    /// whole process with exit code 0, so no caller regains control. Headings go through
    /// gmutils.Log, whose outputs InitWithNPM can redirect, while the option tables go straight to
    /// Console.Out.
    /// </summary>
    static void ShowHelpAndQuit()
    {
        gmutils.Log.WriteLine("Usage is:");
        gmutils.Log.WriteLine("\tgmpm <gmpm options> <package path> <client options>");
        options.WriteOptionDescriptions(Console.Out);

        gmutils.Log.WriteLine("NPM specific options:");
        NPMClient.options.WriteOptionDescriptions(Console.Out);

        foreach (var mode in modeOptions)
        {
            gmutils.Log.WriteLine($"GMPM - {mode.Key} specific options:");
            mode.Value.WriteOptionDescriptions(Console.Out);
        }

        Environment.Exit(0);
    }

    //For special packages, we read it as a list of package files that need to be installed at once
    internal record PackageListEntry
    {
        /// <summary>
        /// packageFile and sourceRoot are the first two space-separated tokens of a list line.
        /// packageParams holds the remaining tokens, grouped as ParsePackageList describes.
        /// </summary>
        internal string packageFile = "";
        internal string sourceRoot = "";
        internal List<string> packageParams = new List<string>();
    }

    /// <summary>
    /// Reads a list file line by line into entries, in file order. Empty lines and lines whose
    /// first non-blank character is '#' are skipped. Every kept line needs at least two tokens, or
    /// the whole parse throws.
    /// </summary>
    public static List<PackageListEntry> ParsePackageList(string packageListFile)
    {
        List<PackageListEntry> packageEntries = new List<PackageListEntry>();
        var packageEntryLines = File.ReadAllLines(packageListFile);
        foreach (var packageEntryLine in packageEntryLines)
        {
            if (!string.IsNullOrEmpty(packageEntryLine) && !packageEntryLine.Trim().StartsWith('#'))
            {
                //Split by space- you can have file paths with spaces (eww) so make sure
                //the implementation can handle this
                string[] packageEntryStrings = packageEntryLine.Split(' ');
                // The split is on single spaces, so two spaces in a row produce an empty token
                // that counts toward this minimum.
                if (packageEntryStrings.Length < 2)
                {
                    throw new Exception($"Invalid packages list entry: {packageEntryLine}");
                }
                PackageListEntry packageEntry = new PackageListEntry();
                packageEntry.packageFile = packageEntryStrings[0];
                packageEntry.sourceRoot = packageEntryStrings[1];

                if (packageEntryStrings.Length > 2)
                {
                    //We have parameters for the config package file
                    //Typically like: -packagename test or just "testparam" (then {TESTPARAM} in file)
                    for (int i = 2; i < packageEntryStrings.Length; ++i)
                    {
                        // A token starting with "-" takes the next token as its value, when there is
                        // one. Example: "a.json src -packagename test flag" gives params
                        // "-packagename test" and "flag".
                        if (packageEntryStrings[i].StartsWith("-") && i + 1 < packageEntryStrings.Length)
                        {
                            packageEntry.packageParams.Add($"{packageEntryStrings[i]} {packageEntryStrings[i + 1]}");
                            ++i;
                        }
                        else
                        {
                            packageEntry.packageParams.Add($"{packageEntryStrings[i]}");
                        }
                    }
                }
                packageEntries.Add(packageEntry);
            }
        }

        return packageEntries;
    }

    /// <summary>
    /// Reads the file, replaces the {NAME} and {NAME_LOWER} placeholders for each param and then
    /// for each qualifying leftover command-line argument, and writes the result back over the same
    /// file.
    /// </summary>
    public static void RewritePackageFileWithParams(string packageFilepath, List<string> packageParams)
    {
        string packageFileContent = File.ReadAllText(packageFilepath);
        foreach (var param in packageParams)
        {
            //Rewrite the package file content with the config params - params written as name=value
            var split = param.Trim().TrimStart('-').Split("=");
            // Every param must contain "="; leading dashes are dropped and the name is upper-cased
            // with dashes turned to underscores. Example: "package-name=Foo" (or "--package-name=Foo")
            // replaces {PACKAGE_NAME} with "Foo" and {PACKAGE_NAME_LOWER} with "foo".
            string paramName = split[0].ToUpper().Replace('-', '_'); //Just a certain way we write command line args
            // Only the text between the first and second "=" is used, so "mode=a=b" substitutes
            // "a". A param with no "=" makes split[1] throw IndexOutOfRangeException.
            packageFileContent = packageFileContent.Replace("{" + paramName + "}", split[1]);
            // Replacement is exact and case-sensitive, so a lower-case {package_name} in the file
            // is left as is.
            packageFileContent = packageFileContent.Replace("{" + paramName + "_LOWER}", split[1].ToLower()); //Some constructs require all lower case
        }
        //Additional args take priority!! (command line args after --)
        foreach (var arg in AdditionalArgs)
        {
            // Only arguments starting with "-" and holding "=" are used, with all leading dashes
            // dropped, so "--mode=dev" fills {MODE} and {MODE_LOWER}.
            if (arg.StartsWith("-") && arg.Contains('='))
            {
                // Follows the same naming rule as above. AdditionalArgs is only filled when Main
                // parsed a command line, so in-process callers get the package params alone.
                var split = arg.TrimStart('-').Trim().Split("=");
                string paramName = split[0].ToUpper().Replace('-', '_'); //Just a certain way we write command line args
                packageFileContent = packageFileContent.Replace("{" + paramName + "}", split[1]);
                packageFileContent = packageFileContent.Replace("{" + paramName + "_LOWER}", split[1].ToLower()); //Some constructs require all lower case
            }
        }
        // Overwrites the input file in place, so its placeholders are gone after one call.
        File.WriteAllText(packageFilepath, packageFileContent);
    }

    //Copy a directory's contents to a target dir, overwriting files if they exist
    static internal void CopyDirectory(string sourceDir, string targetDir)
    {
        // Creates the target, with any missing parents, so File.Copy has somewhere to write.
        if (!Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }
        foreach (var filePath in Directory.GetFiles(sourceDir))
        {
            string destFilePath = Path.Combine(targetDir, Path.GetFileName(filePath));
            if (File.Exists(destFilePath))
            {
                // File.Copy without its overwrite flag throws on an existing file, which is why
                // the file is deleted first. Files already in the target that have no counterpart
                // in the source are kept.
                File.Delete(destFilePath); //Overwrite
            }
            File.Copy(filePath, destFilePath);
        }

        foreach (var directoryPath in Directory.GetDirectories(sourceDir))
        {
            // Recurses once per subdirectory. Example: src/a/b.txt lands at target/a/b.txt.
            CopyDirectory(directoryPath, Path.Combine(targetDir, Path.GetFileName(directoryPath)));
        }
    }
}
