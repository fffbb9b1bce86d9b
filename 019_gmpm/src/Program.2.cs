/*
 * Runs a command-line package manager and exposes the same operations as a static library API over
 * a package client backend. Main fills the static properties from the global options, creates the
 * client, and lets the client consume its own options from the leftover arguments. The mode's
 * option set then takes what remains, and Main dispatches to one Run* method chosen by Mode. Every
 * library method works through the shared static currentClient, which Main or InitWithNPM must set
 * first. ParsePackageList and RewritePackageFileWithParams turn package-list lines and the
 * leftover arguments into {NAME} placeholder substitutions inside package files.
 */
using NDesk.Options;
using gmpm.PackageClients;
using System;
using gmutils;

namespace gmpm
{

    /// <summary>
    /// Package name and version pair used as a dictionary key and list element, whose identity is
    /// the name alone.
    /// </summary>
    public struct PackageAndVersion
    {
        public string ScopedName { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// The static object.Equals call boxes both values and reaches the object override, so this
        /// overload also compares ScopedName only.
        /// </summary>
        public bool Equals(PackageAndVersion other)
        {
            return Equals(other, this);
        }

        public override bool Equals(object? obj)
        {
            // Rejects null and any other runtime type before the cast below.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Equality compares ScopedName only, so two entries with the same name and different
            // versions are equal. GetHashCode also uses ScopedName only, so such pairs share a
            // dictionary bucket.
            return ((PackageAndVersion)obj).ScopedName.Equals(ScopedName);
        }

        /// <summary>
        /// Uses name-only equality, so two entries with the same name and different versions
        /// compare equal.
        /// </summary>
        public static bool operator ==(PackageAndVersion c1, PackageAndVersion c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(PackageAndVersion c1, PackageAndVersion c2)
        {
            return !c1.Equals(c2);
        }

        public override int GetHashCode()
        {
            // A null ScopedName throws here, so it must be set before the value is
            // used as a dictionary key.
            return ScopedName.GetHashCode();
        }
    }
    class Program
    {
        /// <summary>
        /// Folder name placed next to the input file when no output folder is given on the command
        /// line.
        /// </summary>
        const string DEFAULT_INSTALL_FOLDER = ".gmpm";

        internal enum GMPMMode
        {
            Publish,
            Unpublish,
            Install,
            Uninstall
        }

        internal enum PackageClientType
        {
            NPM
        };

        /// <summary>
        /// One parsed line of a package list, as built by ParsePackageList.
        /// </summary>
        internal record PackageListEntry
        {
            internal string packageFile = "";
            internal string sourceRoot = "";
            internal List<string> packageParams = new List<string>();               // [--paramName=paramValue] []
        };
        private static string InstallPath { get; set; } = string.Empty;
        private static string InputFile { get; set; } = string.Empty;
        private static GMPMMode Mode { get; set; } = GMPMMode.Install;
        private static string VersionOrTag { get; set; } = string.Empty;
        private static PackageClientType ClientType { get; set; } = PackageClientType.NPM;
        private static string Registry { get; set; } = "";
        /// <summary>
        /// Arguments left unrecognised by every option set; RewritePackageFileWithParams reads the
        /// "-name=value" entries here as placeholder values.
        /// </summary>
        private static List<string> AdditionalArgs { get; set; } = [];
        private static string UserName { get; set; } = string.Empty;
        private static string Password { get; set; } = string.Empty;
        /// <summary>
        /// Raised by one for each -v occurrence, so CompileVerbose is true after a single -v.
        /// </summary>
        private static int Verbosity { get; set; }
        private static PackageClient? currentClient;


        private static bool CompileVerbose
        {
            get
            {
                return Verbosity > 0;
            }
        }

        static int Main(string[] args)
        {
            // First parse the arguments, the extra -- options can be overridden
            AdditionalArgs = ParseCommandLineOptions(args);
            
            if (ClientType == PackageClientType.NPM) currentClient = new NPMClient();
            else currentClient = new NPMClient();
            // Each stage parses only what earlier stages left: global options first, then the
            // client's options, then the mode's options.
            AdditionalArgs = currentClient.ParseCommandLineOptions(AdditionalArgs.ToArray());

            // Only Unpublish has a mode option set, so the other modes skip this parse.
            if(modeOptions.ContainsKey(Mode))
                AdditionalArgs = modeOptions[Mode].Parse(AdditionalArgs.ToArray());

            int exitCode = 0;
            string action = "";
            switch(Mode)
            {
                case GMPMMode.Publish:
                    exitCode = RunPublishProcess(
                        InputFile, Registry, UserName, Password);
                    action = "publish";
                    break;
                case GMPMMode.Unpublish:
                    // ShowHelpAndQuit ends the process with code 0, so a missing version never
                    // reaches RunUnpublishProcess.
                    if (string.IsNullOrEmpty(VersionOrTag)) { Log.WriteError("Version or Tag is required to unpublish a package");ShowHelpAndQuit(); }
                    exitCode = RunUnpublishProcess(
                        InputFile, Registry, VersionOrTag);
                    action = "unpublish";
                    break;
                case GMPMMode.Install:
                    exitCode = RunInstallProcess(InputFile, InstallPath, Registry);
                    action = "install";
                    break;
                case GMPMMode.Uninstall:
                    exitCode = RunUninstallProcess(InputFile, InstallPath);
                    action = "uninstall";
                    break;
            }

            // The same code is the process exit code returned from Main.
            Log.WriteLine($"GMPM {action} completed with exit code: {exitCode}");

            return exitCode;
        }

        // ------------------
        // ----- Library API ---
        // ------------------

        public static int InitWithNPM (string npmPath="npm", string nodePath="node", Action<string>? _outWrite = null, Action<string>? _errWrite = null)
        {
            // Shuts down any earlier client before replacing it, since only one client is held at
            // a time.
            if(currentClient != null) currentClient.Shutdown();
            // These paths are static, so they apply to every NPMClient created afterwards.
            NPMClient.NPMPath = npmPath;
            NPMClient.NodePath = nodePath;
            Log.SetOutputs(_outWrite, _errWrite);

            currentClient = new NPMClient();
            Log.WriteLine($"Initialised GMPM with NPM Backend");

            return 0;
        }

        public static int RunInstallProcess(string packageFile, string packagesInstallDir, string packageRemote)
        {
            // Creates the install folder before the client runs, so the client always gets an
            // existing directory.
            if (!Directory.Exists(packagesInstallDir))
            {
                Directory.CreateDirectory(packagesInstallDir);
            }
            
            // No null check here; calling this before Main or InitWithNPM sets the client throws
            // NullReferenceException.
            return currentClient!.Install(packageFile, packagesInstallDir, packageRemote);
        }

        public static int RunUninstallProcess(string packageToUninstall, string packagesInstallDir)
        {
            return currentClient!.Uninstall(packageToUninstall, packagesInstallDir);
        }

        public static int RunPublishProcess (string packageOrListFile, string registry, string username, string password)
        {
            return currentClient!.Publish(packageOrListFile, registry, username, password);
        }

        public static int RunUnpublishProcess(string packageOrListFile, string registry, string versionOrTag)
        {
            return currentClient!.Unpublish(packageOrListFile, registry, versionOrTag);
        }

        /// <summary>
        /// Returns null and logs when no client is set; otherwise the client's result is passed
        /// through.
        /// </summary>
        public static List<string>? GetPackageVersions(string registryUrl, string packageName,string username, string password)
        {
            if(currentClient==null) 
            { 
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend"); 
                return null;
            }
            return currentClient!.GetAllPackageVersions(registryUrl, packageName, username, password);
        }

        public static Dictionary<string, object>? GetAvailablePackages(string registryUrl, string username, string password)
        {
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return null;
            }
            return currentClient.GetAllAvailablePackages(registryUrl, username, password);
        }

        public static string GetInstalledPackageJsonFile(string installRoot, string scopedPackageName)
        {
            return currentClient!.GetInstalledPackageJsonFile(installRoot, scopedPackageName);
        }

        /// <summary>
        /// Maps each requested name to its installed version. Names with a null version are left
        /// out, and a duplicate name in packageNames makes Add throw.
        /// </summary>
        public static Dictionary<string,string> GetInstalledPackageVersions(
            string installRoot, List<string> packageNames)
        {
            Dictionary<string, string> versions = [];
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return versions;
            }

            foreach(string pack in packageNames)
            {
                string v = currentClient.GetInstalledPackageVersion(installRoot, pack);
                // Add throws ArgumentException when packageNames repeats a name.
                if (v != null) versions.Add(pack, v);
            }

            return versions;
        }

        /// <summary>
        /// Builds one key per requested name, and the version here may be null. Because keys
        /// compare by name, a repeated name in packageNames makes Add throw.
        /// </summary>
        public static Dictionary<PackageAndVersion, List<PackageAndVersion>> GetInstalledPackageDependencies(
            string installRoot, List<string> packageNames)
        {
            Dictionary<PackageAndVersion, List<PackageAndVersion>> dependencies = [];
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return dependencies;
            }

            foreach (string pack in packageNames)
            {
                string v = currentClient.GetInstalledPackageVersion(installRoot, pack);
                PackageAndVersion packAndVersion = new PackageAndVersion() { ScopedName = pack, Version = v };
                List<PackageAndVersion> deps = currentClient.GetInstalledPackageDependencies(installRoot, packAndVersion);
                dependencies.Add(packAndVersion, deps);
            }

            return dependencies;
        }

        public static Dictionary<PackageAndVersion, List<PackageAndVersion>> GetAllInstalledPackageDependencies(
            string installRoot)
        {
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return new Dictionary<PackageAndVersion, List<PackageAndVersion>>();
            }

            return currentClient.GetAllInstalledPackageDependencies(installRoot);
        }

        /// <summary>
        /// Keeps only installed packages that no other installed package lists as a dependency.
        /// Example: A lists B, B lists C, and C lists nothing; B and C are removed, so the result
        /// is {A: version}.
        /// </summary>
        public static Dictionary<string,string> GetAllInstalledPackageDependencyTreeRoots(string installRoot)
        {
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return new Dictionary<string,string>();
            }

            Dictionary<PackageAndVersion, List<PackageAndVersion>> deps = 
                currentClient.GetAllInstalledPackageDependencies(installRoot);
            // Removals go to a copy so the dictionary being enumerated is not modified during the
            // loops.
            Dictionary<PackageAndVersion, List<PackageAndVersion>> treeRoots = new Dictionary<PackageAndVersion, List<PackageAndVersion>>(deps);
            foreach (var d in deps)
            {
                foreach (var d2 in deps)
                {
                    // The Contains check uses name-only equality, so a dependency listed with
                    // another version still removes the installed entry. The inequality check
                    // keeps a package from removing itself.
                    if (treeRoots.ContainsKey(d2.Key) && d.Key!=d2.Key && d.Value.Contains(d2.Key)) treeRoots.Remove(d2.Key);
                }
            }
            Dictionary<string, string> ret = [];
            foreach (var r in treeRoots)
            {
                // Keys are already unique by name, so this Add cannot collide.
                ret.Add(r.Key.ScopedName, r.Key.Version);
            }
            return ret;
        }

        /// <summary>
        /// Asks the client for package file content built from the name-to-version map, then
        /// replaces any file at tempPackageFile. With no client it logs and writes nothing.
        /// </summary>
        public static void CreatePackageFile(string tempPackageFile, Dictionary<string,string> packageNamesToVersion, string packageName = "default")
        {
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return;
            }

            string pkgJson = currentClient.CreateProjectPackageFile(packageNamesToVersion, packageName);
            if (File.Exists(tempPackageFile))
            {
                File.Delete(tempPackageFile);
            }
            File.WriteAllText(tempPackageFile, pkgJson);
        }

        /// <summary>
        /// Returns false when no client is set; otherwise it returns the client's login result.
        /// </summary>
        public static bool RegistryLogin(string registryUrl, string username, string password)
        {
            if (currentClient == null)
            {
                Log.WriteLine("No client set for GMPM. Make sure gmpm is initialised with a backend");
                return false;
            }

            return currentClient!.RegistryLogin(registryUrl, username, password);
        }


        // ------------------
        // ----- Private Helper Methods ---
        // ------------------

        private static PackageClientType ParsePackageClient(string p)
        {
            PackageClientType ret;
            if (p == "npm") ret = PackageClientType.NPM;
            else ret = PackageClientType.NPM;     // Default for now
            return ret;
        }

        static List<string> ParseCommandLineOptions(string[] args)
        {
            // Option callbacks run during Parse, so -? prints help and exits before anything below
            // runs.
            List<string> unparsedArgs = options.Parse(args);

            if(unparsedArgs.Count> 0)
            {
                // The first unrecognised argument is taken as the input package or list path and
                // removed from the leftovers.
                InputFile = unparsedArgs[0];
                unparsedArgs.RemoveAt(0);
            }

            if (string.IsNullOrEmpty(InputFile))  // we require an input in all cases
            {
                ShowHelpAndQuit();
            }

            if (string.IsNullOrEmpty(InstallPath))         // Folder not set, use default
            {
                // Example: InputFile "pkgs/list.txt" gives "pkgs/.gmpm". A bare file name has an
                // empty directory, which gives ".gmpm" relative to the working directory.
                InstallPath = Path.Combine(Path.GetDirectoryName(InputFile)!, DEFAULT_INSTALL_FOLDER);
            }

            return unparsedArgs;
        }

        /// <summary>
        /// Names ending in "=" require a value. When several mode flags appear, the last one wins,
        /// because each flag assigns Mode.
        /// </summary>
        private static OptionSet options = new OptionSet
            {
                { "?|help",  "display help usage",
                    _ => ShowHelpAndQuit() },
                { "v|verbose", "verbosity level",
                    _ => Verbosity++ },
                { "of=|output-folder=", "set install path for the packages",
                    p => InstallPath = p },
                { "p|publish", "runs gmpm in publish mode",
                    _ => Mode = GMPMMode.Publish },
                { "up|unpublish", "runs gmpm in unpublish mode",
                    _ => Mode = GMPMMode.Unpublish},
                { "i|install", "runs gmpm in install mode",
                    _ => Mode = GMPMMode.Install  },
                { "u|uninstall", "runs gmpm in uninstall mode",
                    _ => Mode = GMPMMode.Uninstall  },
                { "c=|client=", "client to use (npm, conan)",
                    p => ClientType = ParsePackageClient(p) },
                { "reg=|release-registry=", "release registry URI",
                    r => Registry = r },
                { "username=", "registry username for login if required",
                    r=> UserName = r },
                { "password=", "registry password for login if required"
                        ,r => Password = r }
            };

        /// <summary>
        /// Options for the different modes can be defined here
        /// </summary>
        private static Dictionary<GMPMMode, OptionSet> modeOptions = new Dictionary<GMPMMode, OptionSet>
        {
            { GMPMMode.Unpublish, new OptionSet
                {
                    { "uv=|unpublish-version=", "(Required) version or tag for unpublishing a package"
                        , p => VersionOrTag = p },
                } 
            }
        };


        /// <summary>
        /// Prints the usage line and each option set's descriptions, global first, then NPM, then
        /// each mode. It always exits with code 0, even when called because of a missing input.
        /// </summary>
        private static void ShowHelpAndQuit()
        {
            Log.WriteLine("Usage is:");
            Log.WriteLine("\tgmpm <gmpm options> <package path> <client options>");
            options.WriteOptionDescriptions(Console.Out);

            Log.WriteLine($"NPM specific options:");
            NPMClient.options.WriteOptionDescriptions(Console.Out);

            foreach (var m in modeOptions)
            {
                Log.WriteLine($"GMPM - {m.Key} specific options:");
                m.Value.WriteOptionDescriptions(Console.Out);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Package lists are one package per line of the form:
        /// <package file path/url/folder path> <package install directory>
        /// optionally they can provide parameter key/value pairs in the form - [--paramName=paramValue...].
        /// The can then be edited in to the json file by looking up the {PARAM_NAME} token.
        /// Lines with # before the first value are considered comments
        /// </summary>
        public static List<PackageListEntry> ParsePackageList (string packageListFile)
        {
            // Example line "pkg.tgz src --name=Foo --flag on" gives packageFile "pkg.tgz",
            // sourceRoot "src" and params ["--name=Foo", "--flag on"].
            List<PackageListEntry> packages = new List<PackageListEntry>();
            foreach (var l in File.ReadAllLines(packageListFile))
            {
                // A line of only spaces is not empty and does not start with '#', so it is parsed
                // as an entry with empty fields.
                if (string.IsNullOrEmpty(l) || l.Trim().StartsWith('#')) continue;  // Skip empty lines or comments
                // Splits on single spaces only, so repeated spaces produce empty parts and tabs
                // are not separators.
                string[] parts = l.Split(' ');
                // A line needs at least a package path and a source root, and the exception stops
                // parsing of the whole file.
                if (parts.Length<2) throw new Exception($"Invalid packages list entry: {l}");
                PackageListEntry newPkg = new PackageListEntry
                {
                    packageFile = parts[0],
                    sourceRoot = parts[1],
                };

                if(parts.Length>2)
                {
                    for(int i=2; i<parts.Length; i++)
                    {
                        // A dash token without "=" followed by another token is merged as "name value".
                        // Example: "--x 1" becomes "--x 1", while "--x=1" stays as a single entry.
                        if (parts[i].StartsWith("-") && !parts[i].Contains('=') && i + 1 < parts.Length)
                        {
                            newPkg.packageParams.Add($"{parts[i]} {parts[i+1]}");
                            i++;
                        }
                        else
                        {
                            // Tokens with "=", tokens not starting with "-", and a final dash
                            // token are each kept as a single entry.
                            newPkg.packageParams.Add($"{parts[i]}");
                        }
                    }
                }

                packages.Add(newPkg);
            }
            return packages;
        }

        /// <summary>
        /// Replaces {NAME} and {NAME_LOWER} placeholders in the file with values from
        /// packageParams, then with values from AdditionalArgs, and writes the file back in place.
        /// </summary>
        public static void RewritePackageFileWithParams(string packageFilepath, List<string> packageParams)
        {
            string filetext = File.ReadAllText(packageFilepath);
            foreach (string param in packageParams)
            {
                // split the param name and value
                var split = param.Trim().TrimStart('-').Split("=");
                // Example: "--my-param=Foo" gives the name "MY_PARAM" (the leading dashes are
                // trimmed), which replaces "{MY_PARAM}" with "Foo" and
                // "{MY_PARAM_LOWER}" with "foo". An entry without "=" throws IndexOutOfRange on
                // split[1].
                var name = split[0].ToUpper().Replace('-','_');
                // Only the text between the first and second "=" is used, so "--url=a=b"
                // substitutes "a".
                filetext = filetext.Replace("{" + name + "}", split[1]);
                filetext = filetext.Replace("{" + name + "_LOWER}", split[1].ToLower());
            }

            // Also handle the additional command line params that were passed to this app
            foreach(string param in AdditionalArgs)
            {
                // List parameters are applied first, so a placeholder they already replaced is no
                // longer there for command-line values. Arguments without "-" or "=" are ignored.
                if (param.StartsWith ("-") && param.Contains('='))
                {
                    var split = param.TrimStart('-').Trim().Split("=");
                    var name = split[0].ToUpper().Replace('-','_');
                    filetext = filetext.Replace("{"+name+"}", split[1]);
                    filetext = filetext.Replace("{"+name+"_LOWER}", split[1].ToLower());
                }
            }

            File.WriteAllText(packageFilepath, filetext);
        }
        
        /// <summary>
        /// Recursively copies every file and subfolder into targetDir, deleting same-named target
        /// files before copying. Files already in targetDir with no counterpart in sourceDir stay.
        /// </summary>
        static internal void CopyDirectory(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var dest = Path.Combine(targetDir, Path.GetFileName(file));
                if (File.Exists(dest)) File.Delete(dest);
                File.Copy(file, dest);
            }

            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                // Each subfolder is recreated under targetDir under the same name, including empty
                // ones.
                CopyDirectory(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
            }
        }

    }
}
