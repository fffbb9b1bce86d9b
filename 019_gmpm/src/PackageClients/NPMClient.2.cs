/*
 * Drives the npm and node command-line tools to install, uninstall, publish and unpublish
 * packages. It then rearranges what npm installs: each scoped package's files move to a chosen
 * destination under an install path and are listed in a '{scope}-{name}-{version}.manifest' file
 * at the top of that path. Install runs npm in the package file's directory, then ReformatModules
 * reads each module's name, version and gm.destination through node, clears older copies via their
 * manifests and moves the new files in. Uninstall, version lookup and dependency queries all rely
 * on those manifests and on the renamed '{scope}.{name}.package.json' files. Registry login and
 * package or version listings go over HTTP, and auth tokens are stored in and read back from the
 * npm user configuration. NPMPath and NodePath are static, process-wide settings that the static
 * option set fills from 'npm-path=' and 'node-path='.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using System.Net.Http;
using System.Text.RegularExpressions;
using Semver;
using gmutils;

namespace gmpm.PackageClients 
{
    /// <summary>
    /// Implements PackageClient through shell invocations of npm and node. Instances hold no fields
    /// of their own; everything shared lives in the static NPMPath, NodePath and options members.
    /// </summary>
    class NPMClient : PackageClient 
    {
        /// <summary>
        /// Pasted as text in front of the arguments of every npm command built below; the default
        /// 'npm' is a bare command name left for the shell to resolve.
        /// </summary>
        internal static string NPMPath   { get; set; } = "npm";
        /// <summary>
        /// Backing field for NodePath; the default 'node' is a bare command name, not a file path.
        /// </summary>
        static     string nodePath          =  "node";
        internal static string NodePath 
        {
            get => nodePath;
            set 
            {
                nodePath  = value;
                // try to make the file executable
                if (File.Exists(nodePath))
                {
                    // Only runs when the value names an existing file, so a bare command name such
                    // as the default is stored without any permission change.
                    var status = gmutils.SysUtil.SetTargetPermissions(nodePath, execPerms:true, execAnyGroup:true, readPerms:true, writePerms:true);
                    // A non-zero status ends the whole process right here with that same exit
                    // code; the new path has already been stored by then.
                    if (status != 0)
                    {   // fail
                        // count on the operating system to report the failure
                        Environment.Exit(status);
                    }
                }
            }
        }


        /// <summary>
        /// Each entry takes a value and writes it through the static properties, so parsing
        /// '--node-path=/x/node' runs the NodePath setter and its permission step at parse time.
        /// </summary>
        internal static NDesk.Options.OptionSet options = new NDesk.Options.OptionSet
        {
            { "npm-path=",
                "path to npm backend",
                p => NPMPath = p },
            { "node-path=",
                "path to node backend",
                p => NodePath = p }
        };

        /// <summary>
        /// Applies the option table to args and returns the arguments it did not consume, leaving
        /// them for the caller to handle.
        /// </summary>
        internal override List<string> ParseCommandLineOptions(string[] args) 
        {
            return options.Parse(args);
        }

        private void ParseScopedName(string scopedName, out string scope, out string name)
        {
            name = "";
            scope = "";
            string[] scopeParts = scopedName.Trim().Split('/');
            if(scopeParts.Length > 1)
            {
                scope = scopeParts[0];
                name = scopeParts[1];
            }
            else
            {
                name = scopeParts[0];
            }
        }


        /// <summary>
        /// Installs the dependencies listed in packageFile by running npm inside that file's
        /// directory, then moves the resulting scoped modules under installPath. The return value
        /// is npm's exit code or ReformatModules' status. On either failure, the node_modules
        /// folder and package-lock.json in that directory are removed again before returning.
        /// </summary>
        internal override int Install(string packageFile, string installPath, string registry) 
        {
            int status = 0;

            // Example npm install for installing a package as a dependency.
            //  npm install --prefix "/path/to/directory" --save-dev somePackage

            // Since an npm install will install to /path/to/directory/node_modules
            // The entire idea of this is to work with package files separately. 
            // We can do this at clobber time by creating a new directory structure 
            // and putting packages in known locations


            string installDir = Path.GetDirectoryName(packageFile);

            // First let's remove any existing packages/package lock files.
            CleanModules(installDir);

            // The lock file was just removed, so npm resolves versions afresh from the package
            // file; the registry string goes straight onto the command line after its character
            // check.
            status =  NPMInstall(installDir, registry);

            if(status != 0)
            {
                Log.WriteLine("potential issue when fetching packages, `npm` returned non-zero exit code");
                CleanModules(installDir);
                return status;
            }

            // installDir is passed as modulesRoot, so modules are read from
            // installDir/node_modules while their gm.destination values are resolved against
            // installPath.
            status = ReformatModules(installDir, installPath);

            if (status != 0)
            {
                Log.WriteLine("potential issue when reformatting packages, `npm` returned non-zero exit code");
                CleanModules(installDir);
                return status;
            }

            return status;
        }

        /// <summary>
        /// packageFile is used here as a package name, not a path: it is split into scope and name,
        /// and every matching manifest under installPath is removed along with its files and,
        /// recursively, its dependencies' files. Returns 0 whether or not anything was found.
        /// </summary>
        internal override int Uninstall(string packageFile, string installPath)
        {
            ParseScopedName(packageFile, out var scope, out var packageName);
            DeleteAllPackageFiles(installPath, scope, packageName, true);
            return 0;
        }

        /// <summary>
        /// Logs in first only when both username and password are non-empty; with either one empty,
        /// publishing goes ahead with whatever npm already has configured. The extension then picks
        /// the mode: '.json' publishes one package, '.txt' a package list, anything else returns 1.
        /// The match is case-sensitive, so '.JSON' is rejected.
        /// </summary>
        internal override int Publish(string packageOrListFile, string registry, string username, string password)
        {
            if(!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // user requested auto login
                if(!RegistryLogin(registry, username, password))
                {
                    Log.WriteError("Username and password were provided but login failed. If no login is required, remove them from the publish command");
                    return 1;
                }
            }

            string filext = Path.GetExtension(packageOrListFile);
            switch (filext)
            {
                case ".json":
                    return PublishPackage(packageOrListFile, registry);
                case ".txt":
                    return PublishList(packageOrListFile, registry);
                default:
                    Log.WriteError("Invalid file type for publish action. Requires a package.json file or a gmpm-package-list.txt file");
                    return 1;
            }
        }

        /// <summary>
        /// Same extension dispatch as Publish but with no login step; versionOrTag ends up appended
        /// to the package name as 'name@versionOrTag' in the npm command.
        /// </summary>
        internal override int Unpublish(string packageOrListFile, string registry, string versionOrTag)
        {
            string filext = Path.GetExtension(packageOrListFile);
            switch (filext)
            {
                case ".json":
                    return UnpublishPackage(packageOrListFile, registry, versionOrTag);
                case ".txt":
                    return UnpublishList(packageOrListFile, registry, versionOrTag);
                default:
                    Log.WriteError("Invalid file type for unpublish action. Requires a package.json file or a gmpm-package-list.txt file");
                    return 1;
            }
        }

        /// <summary>
        /// npm publish runs in the directory that holds packageFile, so npm reads the package.json
        /// found in that directory.
        /// </summary>
        internal int PublishPackage(string packageFile, string registry) 
        {
            return NPMPublish(Path.GetDirectoryName(packageFile), registry);
        }

        internal int UnpublishPackage(string packageFile, string registry, string versionOrTag)
        {
            // node prints the name followed by a newline, so the output is trimmed before it is
            // pasted into the npm command; a non-zero status from node is passed back as the
            // result.
            var scopedName = NPMGetAttribute(Path.GetDirectoryName(packageFile), "name");
            if (scopedName.Item1 != 0)
            {
                Log.WriteLine("Unable to find name entry for package: " + packageFile + ". See npm output for more information");
                return scopedName.Item1;
            }
            string scopedNameString = scopedName.Item2.Trim();

            return NPMUnpublish(scopedNameString, registry, versionOrTag);
        }

        /// <summary>
        /// Publishes each entry of a package list in turn, carrying on past failures. It returns 1
        /// if any entry failed, otherwise 0, including for an empty list. Each entry's file is
        /// staged as the working package file, rewritten with the entry's packageParams, published,
        /// and then removed or restored.
        /// </summary>
        internal int PublishList(string packageListFile, string registry) 
        {
            bool errors = false;
            var packageList = Program.ParsePackageList(packageListFile);
            foreach(var listEntry in packageList)
            {
                string originalPackageFilePath;
                string? copiedOriginalPackageFilePath;
                // When sourceRoot is '_' or the package file sits directly in sourceRoot, the file
                // is rewritten in place, so a copy is saved first to restore it later. Otherwise
                // the entry's file is copied to sourceRoot/package.json. The directory test
                // compares plain strings, so 'dir' and 'dir/' count as different.
                bool versionPackageFile = listEntry.sourceRoot == "_" || Path.GetDirectoryName(listEntry.packageFile) == listEntry.sourceRoot;
                if(versionPackageFile)
                {
                    // The backup name is fixed, so only one backup exists at a time. Any leftover
                    // is deleted first because File.Copy without overwrite throws when the target
                    // already exists.
                    copiedOriginalPackageFilePath = Path.Join(Path.GetTempPath(), "package.temp.json");
                    if(File.Exists(copiedOriginalPackageFilePath))
                        File.Delete(copiedOriginalPackageFilePath);
                    File.Copy(listEntry.packageFile, copiedOriginalPackageFilePath);
                    originalPackageFilePath = listEntry.packageFile;
                }
                else
                {
                    originalPackageFilePath = Path.Join(listEntry.sourceRoot, "package.json");
                    copiedOriginalPackageFilePath = listEntry.packageFile;
                }

                // In the in-place case this deletes the package file and copies the backup
                // straight back, leaving an identical working copy. In the other case it replaces
                // any existing sourceRoot/package.json, which is deleted after publishing and not
                // put back.
                if (File.Exists(originalPackageFilePath))
                    File.Delete(originalPackageFilePath);
                File.Copy(copiedOriginalPackageFilePath, originalPackageFilePath);

                // Only the working copy is rewritten; the untouched original stays in the temp
                // backup or at the entry's own path.
                Program.RewritePackageFileWithParams(originalPackageFilePath, listEntry.packageParams);

                // The status is checked only after the cleanup below, so every entry's files are
                // put back the same way whether npm succeeded or not.
                int status = NPMPublish(Path.GetDirectoryName(originalPackageFilePath), registry);
                File.Delete(originalPackageFilePath);

                if(versionPackageFile)
                {
                    // Restores the original to the path the delete above just cleared, then drops
                    // the backup so the next entry can reuse the name.
                    File.Copy(copiedOriginalPackageFilePath, listEntry.packageFile);
                    File.Delete(copiedOriginalPackageFilePath);
                }

                if(status != 0)
                {
                    errors = true;
                    Log.WriteLine("Failed to upload package entry for: " + listEntry.packageFile + ". See npm output for more information");
                    // this allows us to continue to push all packages in the list...
                }
            }

            return errors ? 1 : 0;
        }

        /// <summary>
        /// Mirror of PublishList for unpublishing. Each entry is staged and rewritten the same way,
        /// so the package name is read from the rewritten file, and the same restore runs on every
        /// way out of the loop body. Returns 1 if any entry failed to resolve its name or to
        /// unpublish, otherwise 0.
        /// </summary>
        internal int UnpublishList(string packageListFile, string registry, string versionOrTag)
        {
            bool errors = false;
            var packageList = Program.ParsePackageList(packageListFile);
            foreach (var listEntry in packageList)
            {
                string originalPackageFilePath;
                string? copiedOriginalPackageFilePath;
                bool versionPackageFile = listEntry.sourceRoot == "_" || Path.GetDirectoryName(listEntry.packageFile) == listEntry.sourceRoot;
                if (versionPackageFile)
                {
                    copiedOriginalPackageFilePath = Path.Join(Path.GetTempPath(), "package.temp.json");
                    if (File.Exists(copiedOriginalPackageFilePath))
                        File.Delete(copiedOriginalPackageFilePath);
                    File.Copy(listEntry.packageFile, copiedOriginalPackageFilePath);
                    originalPackageFilePath = listEntry.packageFile;
                }
                else 
                {
                    originalPackageFilePath = Path.Join(listEntry.sourceRoot, "package.json");
                    copiedOriginalPackageFilePath = listEntry.packageFile;
                }

                if (File.Exists(originalPackageFilePath))
                    File.Delete(originalPackageFilePath);
                File.Copy(copiedOriginalPackageFilePath, originalPackageFilePath);

                Program.RewritePackageFileWithParams(originalPackageFilePath, listEntry.packageParams);

                var scopedName = NPMGetAttribute(Path.GetDirectoryName(originalPackageFilePath), "name");
                // A failed name lookup marks the list as failed, restores the files exactly as the
                // normal path does, and moves to the next entry without calling npm.
                if (scopedName.Item1 != 0)
                {
                    errors = true;
                    Log.WriteLine("Unable to find name entry for package: " + listEntry.packageFile + ". See npm output for more information");
                    File.Delete(originalPackageFilePath);
                    if (versionPackageFile)
                    {
                        File.Copy(copiedOriginalPackageFilePath, listEntry.packageFile);
                        File.Delete(copiedOriginalPackageFilePath);
                    }
                    continue;
                }
                string scopedNameString = scopedName.Item2.Trim();

                int status = NPMUnpublish(scopedNameString, registry, versionOrTag);

                // Cleanup comes before the status check here too, so a failed unpublish still
                // leaves the entry's files restored.
                File.Delete(originalPackageFilePath);

                if (versionPackageFile)
                {
                    File.Copy(copiedOriginalPackageFilePath, listEntry.packageFile);
                    File.Delete(copiedOriginalPackageFilePath);
                }

                if (status != 0)
                {
                    errors = true;
                    Log.WriteLine("Failed to unpublish package entry for: " + listEntry.packageFile + ". See npm output for more information");
                    // this allows us to continue to unpublish all packages in the list...
                }
            }

            return errors ? 1 : 0;
        }

        internal override bool RegistryLogin(string registryUrl, string username, string password)
        {
            var target = new Uri(new Uri(registryUrl), "-/user/org.couchdb.user:" + username);
            bool loggedIn = false;

            using (var client = new HttpClient())
            {
                // Add Authorization header with Basic Auth
                var byteArray = System.Text.Encoding.UTF8.GetBytes($"{username}:{password}");
                // The Basic value is the Base64 of the UTF-8 bytes of 'username:password'; the
                // same credentials are also sent in the JSON body.
                var base64String = Convert.ToBase64String(byteArray);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64String);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                // Construct the request payload
                var payload = JsonConvert.SerializeObject(new { username, password });
                // The body serializes to an object with 'username' and 'password' properties,
                // named after the anonymous type's members.
                var content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");

                // Send the PUT request
                var response = client.PutAsync(target, content).Result;

                // Check the response from the server
                var result = response.Content.ReadAsStringAsync().Result;
                // The reply text is read before the status check so that failure messages can
                // include it; both calls block on .Result.
                if (response.IsSuccessStatusCode)
                {
                    // The lookbehind takes the characters between the quotes that follow
                    // '"token":' and optional whitespace, so '{"ok":true,"token":"abc="}' yields
                    // 'abc='. An empty quoted token still counts as a match.
                    Match match = Regex.Match(result, @"(?<=""token"":\s*"")[^""]*");
                    if (match.Success)
                    {
                        var authToken = match.Value;
                        Console.WriteLine("Login Request succeeded");
                        // save the token in the npm configuration
                        loggedIn = NPMSetAuth(registryUrl, authToken).Item1 == 0;
                    }
                    else
                    {
                        Console.WriteLine("Login Request failed: AuthToken not found in response. " + result);
                    }
                }
                else
                {
                    Console.WriteLine($"Login Request failed: {response.StatusCode}: {result}");
                }
            }

            // a rejected login, a missing token or a token npm did not store is a failed login
            return loggedIn;
        }

        /// <summary>
        /// Lists all packages by GETting the registry's package listing endpoint resolved against
        /// registryUrl. The response must be a JSON array, and each element is stored whole under
        /// its 'name' property.
        /// </summary>
        internal override Dictionary<string, object> GetAllAvailablePackages(string registryUrl, string username, string password)
        {
            // need to login to get auth token for private registries
            GetAuthToken(registryUrl, out string authToken, username, password);

            Dictionary<string, object> allAvailablePackages = new Dictionary<string, object>();
            var target = new Uri(new Uri(registryUrl), "-/verdaccio/data/packages");

            var client = new HttpClient();
            // The token comes from the npm config or from a login with the given credentials; when
            // neither yields one, the request is sent without an Authorization header.
            if(!string.IsNullOrEmpty(authToken))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }

            // Send the GET request
            var response = client.GetStringAsync(target).Result;

            dynamic json = JsonConvert.DeserializeObject(response);

            List<object> packages = json.ToObject<List<object>>();
            foreach( dynamic pkg in packages)
            {
                string pkgName = pkg.name;
                // Dictionary.Add throws on a repeated name, so the listing must not contain the
                // same package twice.
                allAvailablePackages.Add(pkgName, pkg);
            }

            return allAvailablePackages;
        }

        /// <summary>
        /// GETs the registry document for packageName, resolved against registryUrl by Uri rules,
        /// with the same token handling as GetAllAvailablePackages. Returns the property names of
        /// its 'versions' object, so versions '1.0.0' and '1.1.0' yield those two strings.
        /// </summary>
        internal override List<string> GetAllPackageVersions(string registryUrl, string packageName, string username, string password)
        {
            // need to login to get auth token for private registries
            GetAuthToken(registryUrl, out string authToken, username, password);

            List<string> allAvailableVersions = new List<string>();
            var target = new Uri(new Uri(registryUrl), packageName);

            var client = new HttpClient();
            if (!string.IsNullOrEmpty(authToken))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }

            // Send the GET request
            var response = client.GetStringAsync(target).Result;

            dynamic json = JsonConvert.DeserializeObject(response);

            Dictionary<string, object> versions = json.versions.ToObject<Dictionary<string, object>>();
            foreach (string ver in versions.Keys)
            {
                allAvailableVersions.Add(ver);
            }

            return allAvailableVersions;
        }

        /// <summary>
        /// Finds the installed '{scope}.{name}.package.json' through the lines of the package's
        /// manifests. If none of them lists an existing file with that name, it falls back to a
        /// recursive search of installRoot. For an unscoped 'tool' the searched file is
        /// '.tool.package.json' and the manifests are '-tool-*.manifest'. Returns string.Empty when
        /// nothing is found.
        /// </summary>
        internal override string? GetInstalledPackageJsonFile(string installRoot, string scopedPackageName)
        {
            ParseScopedName(scopedPackageName, out var scope, out var packageName);

            string? packageJsonFile = null;
            var manifests = GetPackageManifestFiles(installRoot, scope, packageName);
            if (manifests != null)
            {
                foreach (var manifest in manifests)
                {
                    var files = File.ReadAllLines(manifest);
                    foreach (var file in files)
                    {
                        // Manifest lines are paths relative to installRoot, as written by
                        // ReformatModules; lines whose file no longer exists are skipped.
                        var fileFullPath = Path.Combine(installRoot, file);
                        if (File.Exists(fileFullPath))
                        {
                            if (Path.GetFileName(fileFullPath) == scope + "." + packageName + ".package.json")
                            {
                                packageJsonFile = fileFullPath;
                                break;
                            }
                        }
                    }

                    if (packageJsonFile != null)
                        break; // no need to look at additional manifest files
                }
            }

            if (packageJsonFile == null)
            {
                // try to find anyways. For legacy reasons we'll scan the whole install directory
                packageJsonFile = FindPackageJsonFile(installRoot, scope, packageName);
            }

            return packageJsonFile ?? string.Empty;
        }

        /// <summary>
        /// Returns null when the path does not exist, including for the empty string
        /// GetInstalledPackageJsonFile gives when nothing is found. Otherwise returns the parsed
        /// JSON as a dynamic object; malformed JSON throws from the parser.
        /// </summary>
        internal dynamic? DeserializeInstalledPackageJsonFile(string packageJsonFile)
        {
            // make sure it exists
            if (!Path.Exists(packageJsonFile))
            {
                return null;
            }
            string text = File.ReadAllText(packageJsonFile);
            return JsonConvert.DeserializeObject(text);
        }

        /// <summary>
        /// Returns the parsed content of the first existing listed file whose name ends in
        /// '.package.json', or null when there is none. It does not check which package that file
        /// belongs to.
        /// </summary>
        internal dynamic? GetInstalledPackageJsonFileFromManifest(string installRoot, string manifestFile)
        {
            string? packageJsonFile = null;
            var files = File.ReadAllLines(manifestFile);
            foreach (var file in files)
            {
                var fileFullPath = Path.Combine(installRoot, file);
                if (File.Exists(fileFullPath) && fileFullPath.EndsWith(".package.json"))
                {
                        packageJsonFile = fileFullPath;
                        break;
                }
            }

            if (packageJsonFile != null)
            {
                return JsonConvert.DeserializeObject(File.ReadAllText(packageJsonFile));
            }

            return null;
        }

        /// <summary>
        /// Prefers a token already stored in the npm user config for the registry's host. Only if
        /// none is found and both credentials are non-empty does it log in and read the config
        /// again, so a true result always comes from the config file. authToken is empty whenever
        /// the result is false.
        /// </summary>
        internal bool GetAuthToken(string registry, out string authToken, string username, string password)
        {
            bool success = NPMGetAuthToken(registry, out authToken);
            if(!success)
            {
                // if username and password are provided, try to login and get an auth token
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    if(RegistryLogin(registry, username, password))
                    {
                        success = NPMGetAuthToken(registry, out authToken);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Reads 'version' from the package file found by GetInstalledPackageJsonFile; null when no
        /// such file exists.
        /// </summary>
        internal override string? GetInstalledPackageVersion(string installRoot, string scopedPackageName)
        {
            var packageJsonFile = GetInstalledPackageJsonFile(installRoot, scopedPackageName);
            var packageJson = DeserializeInstalledPackageJsonFile(packageJsonFile);

            // return the version
            if (packageJson != null)
                return packageJson.version;
            return null;
        }

        /// <summary>
        /// Starts the recursive walk with a fresh visited set, so each call computes the whole
        /// transitive list from scratch.
        /// </summary>
        internal override List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion)
        {
            return GetInstalledPackageDependencies(installRoot, packageVersion, new HashSet<string>());
        }

        /// <summary>
        /// Builds the transitive list of installed dependencies; only the package's name is used
        /// for the lookup. A direct dependency counts only when its range parses as an npm range,
        /// the package is installed, and its version parses strictly and satisfies the range. For
        /// example, '^1.2.0' keeps installed '1.4.0' but drops '2.0.0'. Dependencies failing any
        /// check are left out without failing the call.
        /// </summary>
        private List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion, HashSet<string> visited)
        {
            var packageDependencies = new List<PackageAndVersion>();

            var packageJsonFile = GetInstalledPackageJsonFile(installRoot, packageVersion.ScopedName);
            var packageJson = DeserializeInstalledPackageJsonFile(packageJsonFile);

            if (packageJson != null)
            {
                if(packageJson.dependencies != null)
                {
                    // Round-trips the dependencies object through its JSON text to obtain plain
                    // name-to-range strings.
                    Dictionary<string, string> depends = JsonConvert.DeserializeObject<Dictionary<string, string>>(packageJson.dependencies.ToString());
                    foreach (var depend in depends)
                    {
                        if(SemVersionRange.TryParseNpm(depend.Value, out var reference))
                        {
                            string? version = GetInstalledPackageVersion(installRoot, depend.Key);
                            if (version != null)
                            {
                                // Strict parsing rejects forms such as a leading 'v' or '1.0' with
                                // a missing part; such a failure is printed and that dependency is
                                // skipped.
                                try
                                {
                                    // create a SemVersion from the version string
                                    var semVer = SemVersion.Parse(version, SemVersionStyles.Strict);
                                    // check if the version satisfies the range
                                    if (semVer.Satisfies(reference))
                                    {
                                        var pkgAndVersion = new PackageAndVersion() { ScopedName = depend.Key, Version = version };
                                        packageDependencies.Add(pkgAndVersion);
                                    }
                                }
                                catch (Exception e) when (e is ArgumentException || e is FormatException)
                                {
                                    Console.WriteLine($"Invalid version for package {depend.Key} {version.ToString()} : {e.Message}");
                                }
                            }
                        }
                    }
                }
            }

            // Each direct dependency is added once, and its own dependencies are then appended
            // unless already present; presence is judged by PackageAndVersion equality.
            List<PackageAndVersion> ret = new List<PackageAndVersion>();
            foreach(var thisPackage in packageDependencies)
            {
                if(!ret.Contains(thisPackage))
                    ret.Add(thisPackage);

                // visited holds 'name@version' keys for the whole walk, so a package expanded
                // anywhere earlier is not expanded again; this stops the recursion on cycles such
                // as A needing B and B needing A.
                if (!visited.Add(thisPackage.ScopedName + "@" + thisPackage.Version))
                    continue;

                // get the dependencies of this package
                var subDependencies = GetInstalledPackageDependencies(installRoot, thisPackage, visited);
                ret.AddRange(subDependencies.Where(x => !ret.Contains(x)));
            }

            return ret;
        }

        /// <summary>
        /// Maps each package with a manifest directly in installRoot to its transitive installed
        /// dependencies. A manifest is skipped if it lists no existing '.package.json' or its file
        /// lacks a name or version. When two manifests give the same name and version, the first
        /// one enumerated wins.
        /// </summary>
        internal override Dictionary<PackageAndVersion, List<PackageAndVersion>> GetAllInstalledPackageDependencies(string installRoot)
        {
            // key is the package name, value is a list of dependencies
            var packageMap = new Dictionary<PackageAndVersion, List<PackageAndVersion>>();

            // Only the top level is searched, which is where CreateManifestFile writes manifests.
            List<string> installedPackageManifests = Directory.GetFiles(installRoot, "*.manifest", SearchOption.TopDirectoryOnly).ToList();
            foreach(var manifest in installedPackageManifests)
            {
                var packageJson = GetInstalledPackageJsonFileFromManifest(installRoot, manifest);
                if(packageJson != null)
                {
                    string pkgName = packageJson.name;
                    string pkgVersion = packageJson.version;

                    if (pkgName != null && pkgVersion != null)
                    {
                        var pkgAndVersion = new PackageAndVersion() { ScopedName = pkgName, Version = pkgVersion };
                        var dependencies = GetInstalledPackageDependencies(installRoot, pkgAndVersion);
                        if (!packageMap.ContainsKey(pkgAndVersion))
                        {
                            packageMap.Add(pkgAndVersion, dependencies);
                        }
                    }
                }
            }

            return packageMap;
        }

        internal override string? CreateProjectPackageFile(Dictionary<string, string> packageNamesToVersion, string projectName)
        {
            var packageDependencies = new List<string>();
            foreach (var package in packageNamesToVersion)
            {
                packageDependencies.Add($"\"{package.Key}\" : \"{package.Value}\"");
            }

            return string.Format(TemplatePackageFileText, projectName, string.Join(",\n\t\t", packageDependencies));
        }

        internal override int Shutdown()
        {
            // This is a no-op for npm since we don't have a service to shut down.
            return 0;
        }
        /// <summary>
        /// Format string for CreateProjectPackageFile: doubled braces become literal braces, {0} is
        /// the project name and {1} the joined dependency lines; lines end in CR LF.
        /// </summary>
        public const string TemplatePackageFileText =
"{{\r\n    \"name\": \"{0}\",\r\n    \"version\": \"1.0.0\",\r\n    \"dependencies\" : {{\r\n        {1}\r\n    }}\r\n}}";

        /// <summary>
        /// Matches whitespace, both quote kinds, backtick, and the characters $ ; &amp; | &lt; &gt;
        /// ( ) ^ %, any of which would change how a shell splits or interprets the command text.
        /// </summary>
        static readonly Regex UnsafeShellCharacters = new Regex(@"[\s""'`$;&|<>()^%]");

        static bool IsShellSafe(string value)
        {
            return string.IsNullOrEmpty(value) || !UnsafeShellCharacters.IsMatch(value);
        }

        /// <summary>
        /// Runs 'npm install --registry &lt;registry&gt; --loglevel verbose' in installDir and
        /// returns its exit code. If registry fails IsShellSafe, it returns 1 without running
        /// anything.
        /// </summary>
        int NPMInstall(string installDir, string registry) 
        {
            if (!IsShellSafe(registry))
            {
                Log.WriteError("Refusing to run npm with unsafe registry '{0}'", registry);
                return 1;
            }
            // run the install command
            return gmutils.SysUtil.RunShellCommand(installDir, NPMPath + " install --registry " + registry + " --loglevel verbose");
        }

        /// <summary>
        /// Applies the same registry check as NPMInstall, then runs 'npm publish --registry
        /// &lt;registry&gt;' in packagePath and returns npm's exit code.
        /// </summary>
        int NPMPublish(string packagePath, string registry) 
        {
            if (!IsShellSafe(registry))
            {
                Log.WriteError("Refusing to run npm with unsafe registry '{0}'", registry);
                return 1;
            }
            // run the publish command
            return gmutils.SysUtil.RunShellCommand(packagePath, NPMPath + " publish --registry " + registry);
        }

        int NPMUnpublish(string packageName, string registry, string versionOrTag)
        {
            if (!IsShellSafe(packageName) || !IsShellSafe(registry) || !IsShellSafe(versionOrTag))
            {
                Log.WriteError("Refusing to run npm unpublish with unsafe arguments for package '{0}'", packageName);
                return 1;
            }
            // run the unpublish command
            return gmutils.SysUtil.RunShellCommand(Environment.CurrentDirectory, $"{NPMPath} unpublish {packageName}@{versionOrTag} --registry {registry}");
        }


        (int, string) NPMGetAttribute(string installDir, string attribute) 
        {
            // read the attribute from the package file
            return gmutils.SysUtil.RunShellCommandGetOutput(installDir, NodePath + " -p \"\"require('./package.json')." + attribute + "\"\"");
        }

        (int, string) NPMSetAuth(string registry, string authToken)
        {
            Uri registryUri = new Uri(registry);

            // since we are using a nonstandard port syntax remove it without removing the host and scheme for the purpose of login
            var host = registryUri.Host;

            if (!IsShellSafe(authToken))
            {
                Log.WriteError("Refusing to store an auth token containing unsafe characters");
                return (1, string.Empty);
            }

            // store the auth token in the npm configuration (key and token passed as arguments, not as command text)
            return gmutils.SysUtil.RunShellCommandGetOutput(Environment.CurrentDirectory, $"{NPMPath} set", false, $"//{host}/:_authToken", authToken);
        }

        /// <summary>
        /// Asks npm for its full config as JSON, opens the file named by 'userconfig', and returns
        /// the first line of the form '//host/:_authToken="token"' whose host equals the registry
        /// host. The token must be in double quotes and consist only of letters, digits and '='.
        /// Any failed step returns false with authToken empty.
        /// </summary>
        private bool NPMGetAuthToken(string registry, out string authToken)
        {
            Uri registryUri = new Uri(registry);

            // since we are using a nonstandard port syntax remove it without removing the host and scheme for the purpose of login
            var host = registryUri.Host;

            authToken = string.Empty;

            // run the config command with --json flag
            var result = gmutils.SysUtil.RunShellCommandGetOutput(Environment.CurrentDirectory, NPMPath + " config ls -l --json", false);
            int statusCode = result.Item1;
            var output = result.Item2;

            if (statusCode == 0)
            {
                // parse the json output
                dynamic json = JsonConvert.DeserializeObject(output);
                // check for null or empty
                if (json == null)
                {
                    return false;
                }
                string userConfigFile = json["userconfig"];
                if (string.IsNullOrEmpty(userConfigFile))
                {
                    return false;
                }
                if (File.Exists(userConfigFile))
                {
                    var userConfig = File.ReadAllLines(userConfigFile);
                    foreach (var line in userConfig)
                    {
                        // do a regex match on '//([a-z0-9-.]*)/:_authToken="([a-zA-Z0-9=]*)"'
                        Regex regex = new Regex(@"^\/\/([a-z0-9-.]*)\/:_authToken=\""([a-zA-Z0-9=]*)\""$");
                        MatchCollection matches = regex.Matches(line);
                        // The pattern is anchored to the whole line, so there is at most one
                        // match, and Groups.Count is 3: the whole match plus host and token.
                        if (matches.Count == 1)
                        {
                            // get the registry
                            if(matches[0].Groups.Count == 3)
                            {
                                var matchedRegistry = matches[0].Groups[1].Value;
                                var matchedToken = matches[0].Groups[2].Value;
                                if (matchedRegistry == host)
                                {
                                    authToken = matchedToken;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes node_modules and package-lock.json from the package directory if present. Runs
        /// before npm install so earlier results do not mix in, and after failures to discard the
        /// partial output.
        /// </summary>
        void CleanModules(string installDir) 
        {
            var modulesPath = Path.Combine(installDir, "node_modules");
            var lockFile = Path.Combine(installDir, "package-lock.json");

            // if the modules folder exists, we should delete it first
            if(Directory.Exists(modulesPath))
                Directory.Delete(modulesPath, true);

            // if the lock file exists we should delete it first
            if(File.Exists(lockFile))
                File.Delete(lockFile);
        }

        /// <summary>
        /// Holds where one module from node_modules is moved, plus the scope, name and version used
        /// to name its package file and manifest.
        /// </summary>
        struct ModuleData
        {
            public string Destination;
            public string Version;
            public string Scope;
            public string Name;
        };

        int GetAllNodeModules(string modulesRoot, string installPath, out Dictionary<string, ModuleData> modules) 
        {
            int status = 0;

            string[] scopeDirs = Directory.GetDirectories(Path.Combine(modulesRoot, "node_modules"), "@*");

            modules = new();

            foreach(var scopeDir in scopeDirs)
            {
                if (Directory.Exists(scopeDir)) 
                {
                    string[] moduleDirs = Directory.GetDirectories(scopeDir);
                    foreach (string moduleDir in moduleDirs) 
                    {
                        // get the module name
                        var result = NPMGetAttribute(moduleDir, "name");
                        // check status and error code
                        status = result.Item1;
                        if (status != 0) return status;
                        string nameAndScope = result.Item2;
                        ParseScopedName(nameAndScope, out var scope, out var name);

                        var moduleNameResult = NPMGetAttribute(moduleDir, "version");
                        status = moduleNameResult.Item1;
                        if (status != 0) return status;
                        string versionString = moduleNameResult.Item2;
                        string moduleVersion = versionString.Trim();

                        // gm.destination is a nested property. When node fails, for example
                        // because there is no 'gm' object, or prints nothing, the module's
                        // destination is its own scope directory inside node_modules.
                        var destinationResult = NPMGetAttribute(moduleDir, "gm.destination");
                        int destinationStatus = destinationResult.Item1;
                        string destinationString = destinationResult.Item2;
                        if (destinationStatus != 0 || string.IsNullOrEmpty(destinationString))
                        {
                            ModuleData data = new() { Destination = scopeDir, Version = moduleVersion, Name = name, Scope = scope };
                            modules.Add(moduleDir, data);
                        }
                        else
                        {
                            destinationString = destinationString.Trim();
                            if (!IsWithinDirectory(installPath, destinationString))
                            {
                                Log.WriteError("destination '{0}' for module '{1}' is outside of install path '{2}'", destinationString, name, installPath);
                                return 1;
                            }
                            // Relative destinations land under installPath, so 'assets/ui' with
                            // installPath '/proj/lib' gives '/proj/lib/assets/ui'.
                            string destination = Path.Combine(installPath, destinationString.Trim());
                            ModuleData data = new() { Destination = destination, Version = moduleVersion, Name = name, Scope = scope };
                            modules.Add(moduleDir, data);
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Resolves both paths to full form and checks the relative path between them: it counts as
        /// inside when it is '.' or does not start with '..' plus a separator and is not rooted.
        /// With base '/proj/lib', 'assets' is inside, '../x' is outside, and '/etc' becomes
        /// '../../etc', outside.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            var root = Path.GetFullPath(Path.Combine(baseDir, "."));
            var full = Path.GetFullPath(Path.Combine(baseDir, path));
            var relative = Path.GetRelativePath(root, full);
            return relative == "." || !(relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar) || Path.IsPathRooted(relative));
        }

        /// <summary>
        /// Turns npm's node_modules tree in modulesRoot into the managed layout under installPath.
        /// All modules are read and their destinations checked first, so any failure there returns
        /// before anything is deleted or moved.
        /// </summary>
        int ReformatModules(string modulesRoot, string installPath) 
        {
            // get all the known node modules
            int status =  GetAllNodeModules(modulesRoot, installPath, out var modules);
            if (status != 0)
            {
                return status;
            }

            // clean out any existing modules in the target install path
            // loop through all folders the node_modules
            foreach(var moduleData in modules.Values)
            {
                // Every old copy, with the dependencies named in its package file, is removed
                // before any new module moves in. Doing this per module inside the move loop would
                // let a later module's dependency cleanup delete a module just installed.
                DeleteAllPackageFiles(installPath, moduleData.Scope, moduleData.Name, deleteDependencies: true);
            }

            // Each module's package file is moved and renamed, and its remaining files are moved
            // with their paths recorded relative to installPath. A manifest listing those paths is
            // then written, and the source directory is deleted.
            foreach (var entry in modules)
            {
                var source = entry.Key;
                var module = entry.Value;

                // create the destination folder
                Directory.CreateDirectory(module.Destination);
                // loop through the node module folder
                List<string> directoryFiles = new();

                // move the package file
                MovePackageFile(installPath, source, module.Destination, module.Scope, module.Name, ref directoryFiles);

                // move all other files manually to avoid copying .bin
                MoveAllFiles(installPath, source, module.Destination, ref directoryFiles);

                // create a manifest file with the file entries
                CreateManifestFile(installPath, module.Scope, module.Name, module.Version, directoryFiles);

                // we can cleanup now
                if (Directory.Exists(source))
                    Directory.Delete(source, true);
            }

            return status;
        }

        /// <summary>
        /// Lists '{scope}-{name}-*.manifest' at the top of installPath, which covers every
        /// installed version. Returns null when installPath does not exist and an empty array when
        /// nothing matches.
        /// </summary>
        string[]? GetPackageManifestFiles(string installPath, string packageScope, string packageName)
        {
            // format the manifest file name
            var manifestFileWildcard = string.Format("{0}-{1}-*.manifest", packageScope, packageName);

            // check for the manifest file existance
            if (Directory.Exists(installPath))
            {
                return Directory.GetFiles(installPath, manifestFileWildcard, SearchOption.TopDirectoryOnly);
            }

            return null;
        }

        /// <summary>
        /// Recursive fallback search for '{scope}.{name}.package.json' anywhere under installPath.
        /// Returns the first path Directory.GetFiles yields, or null when the directory is missing
        /// or holds no such file.
        /// </summary>
        string? FindPackageJsonFile(string installPath, string packageScope, string packageName)
        {
            // format the manifest file name
            var packageFileName = packageScope + "." + packageName + ".package.json";

            // check for the manifest file existance
            if (Directory.Exists(installPath))
            {
                var files = Directory.GetFiles(installPath, packageFileName, SearchOption.AllDirectories);
                if(files.Length > 0)
                {
                    return files[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes every installed version of a package: each existing listed file is deleted,
        /// emptied directories are pruned up to installPath, and the manifest goes too. With
        /// deleteDependencies, the dependencies named in each deleted '.package.json' are then
        /// removed the same way, following only names that split on '/' into two parts.
        /// </summary>
        void DeleteAllPackageFiles(string installPath, string packageScope, string packageName, bool deleteDependencies)
        {
            var manifestPaths = GetPackageManifestFiles(installPath, packageScope, packageName);
            if (manifestPaths != null)
            {
                List<KeyValuePair<string[], string>> dependencies = new();
                // found the file, read it and delete all files in paths indicated
                // delete the manifest file too
                foreach (var manifestPath in manifestPaths)
                {
                    // Rebuilt for each manifest, so each version triggers removal of only its own
                    // dependencies.
                    dependencies.Clear();

                    var files = File.ReadAllLines(manifestPath);
                    foreach (var file in files)
                    {
                        var fileFullPath = Path.Combine(installPath, file);
                        if (File.Exists(fileFullPath))
                        {
                            if(deleteDependencies && fileFullPath.EndsWith(".package.json"))
                            {
                                GetPackageDependencies(fileFullPath, ref dependencies);
                            }

                            File.Delete(fileFullPath);
                        }
                        // Runs for every listed path, whether or not its file still exists, so
                        // directories emptied earlier are still pruned.
                        DeleteAllPackageDirectories(Path.GetDirectoryName(fileFullPath), installPath);
                    }

                    // The manifest is deleted before recursing into dependencies, so a dependency
                    // cycle finds no manifest on the second visit and the recursion stops.
                    File.Delete(manifestPath);

                    if (deleteDependencies)
                    { 
                        foreach (var dependency in dependencies)
                        {
                            var scoped = dependency.Key;
                            if (scoped.Length > 1)
                                DeleteAllPackageFiles(installPath, scoped[0], scoped[1], true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes dir if it exists and is empty, then repeats on its parent. It stops at a
        /// non-empty or missing directory or at installPath itself, comparing full paths
        /// case-insensitively. For example, emptying '/proj/lib/a/b' removes 'b', then 'a' if
        /// empty, and stops at '/proj/lib'.
        /// </summary>
        void DeleteAllPackageDirectories(string dir, string installPath)
        {
            // do not allow removing everything in installPath or any parent of it
            if (string.Equals(Path.GetFullPath(dir), Path.GetFullPath(installPath), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (Directory.Exists(dir) && Directory.GetDirectories(dir).Length == 0 && Directory.GetFiles(dir).Length == 0)
            {
                Directory.Delete(dir);
                var parent = Path.GetFullPath(Path.Combine(dir, ".."));
                DeleteAllPackageDirectories(parent, installPath);
            }
        }

        void GetPackageDependencies(string packageFilename, ref List<KeyValuePair<string[], string>> dependencies)
        {
            string packageFileContents = File.ReadAllText(packageFilename);
            dynamic json = JsonConvert.DeserializeObject(packageFileContents);
            dynamic? deps = json?.dependencies;
            if (deps != null)
            {
                foreach (var item in deps)
                {
                    string[] pkg = ((string)item.Name).Split("/");
                    dependencies.Add(new KeyValuePair<string[], string>(pkg, (string)item.Value));
                }
            }
        }

        /// <summary>
        /// Writes '{scope}-{name}-{version}.manifest' at the top of installPath, with one relative
        /// path per line separated by '\n'. File.WriteAllText replaces an existing manifest for the
        /// same version.
        /// </summary>
        void CreateManifestFile(string installPath, string moduleScope, string moduleName, string versionString, List<string> list) 
        {
            // format the manifest file name
            var manifestFile = string.Format("{0}-{1}-{2}.manifest", moduleScope, moduleName, versionString);
            var manifestPath = Path.Combine(installPath, manifestFile);

            if (Directory.Exists(manifestPath))
                File.Delete(manifestPath);

            File.WriteAllText(manifestPath, string.Join("\n", list.ToArray()));   
        }

        /// <summary>
        /// Moves source/package.json to '{scope}.{name}.package.json' in destination, the name the
        /// lookup methods search for, and records it relative to installPath. A missing
        /// package.json is logged and nothing is recorded. An existing target is deleted first
        /// because File.Move without overwrite throws on it.
        /// </summary>
        static void MovePackageFile(string installPath, string source, string destination, string moduleScope, string moduleName, ref List<string> list)
        {
            // move the package file
            var target = Path.Combine(source, "package.json");
            var output = Path.Combine(destination, moduleScope + "." + moduleName + ".package.json");
            if (!File.Exists(target))
            {
                Log.WriteError("missing package file '{0}' for module '{1}'", target, moduleName);
                return;
            }

            // remove existing file if already there
            if (File.Exists(output))
            {
                Log.WriteLine("package file '{0}' for module '{1}/{2}' already exists. file will be removed", output, moduleScope, moduleName);
                File.Delete(output);
            }
            list.Add(Path.GetRelativePath(installPath, output));
            File.Move(target, output);
        }

        /// <summary>
        /// Moves each file directly in source into destination, overwriting targets, and records
        /// each relative path once, then recurses into each subdirectory. package.json was already
        /// moved by MovePackageFile, so it is not moved again here.
        /// </summary>
        static void MoveAllFiles(string installPath, string source, string destination, ref List<string> list)
        {
            // move all other files manually to avoid copying .bin
            var files = Directory.GetFiles(source);
            foreach (var file in files)
            {
                var filename = Path.GetFileName(file);
                var targetfile = Path.Combine(destination, filename);
                var targetfilerelative = Path.GetRelativePath(installPath, targetfile);
                // track all files in the list
                if (!list.Contains(targetfilerelative))
                {
                    list.Add(targetfilerelative);
                }
                File.Move(file, targetfile, true);
            }

            // we have to do this extra step because really we are just appending the root directory node_modules to whatever destination is defined
            // so packages installed to node_modules/pkg would actually be root/node_modules/node_modules/pkg
            // so just move everything within that into root/node_modules, but create root/node_modules if needed
            // first let's move the directories WITH special handling
            var dirs = Directory.GetDirectories(source);
            foreach (var dir in dirs)
            {
                var dirname = Path.GetFileName(dir);
                // A subdirectory named 'gmpm_node_modules' is moved to the destination as
                // 'node_modules'.
                if(dirname == "gmpm_node_modules")
                    dirname = "node_modules";
                var destDir = Path.Combine(destination, dirname);
                // An existing destination directory is reused and its contents merged; the merge
                // is only reported in the log and does not stop the move.
                if(!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);
                else
                {
                    Log.WriteError("merging directories '{0}' and '{1}'", dir, destDir);
                }
                // move all files in the directory to the target directory
                MoveAllFiles(installPath, dir, destDir, ref list);
            }
        }
    }
}
