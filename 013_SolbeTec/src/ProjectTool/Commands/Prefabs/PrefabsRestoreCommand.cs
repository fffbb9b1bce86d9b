/*
 * Works out which prefab packages a project needs and asks an external package tool to install any
 * that are missing. Execute can load the source project and keep the prefab ids the loader reports
 * as missing. It then scans code and room layers for effects, and checks fonts for SDF use. Each
 * candidate id goes through VerifyPrefabAdded, which looks for a matching prefab.json in the
 * environment packages folder and the local prefabs folder and, when a user project is loaded,
 * attaches the library to it. Missing ids go to CallPackageToolFind, which runs the tool as a
 * child process and then verifies every id again, so success depends on what is on disk afterwards
 * and not on the exit code.
 */
using GMTool.Commands;
using GMTool.Library;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;


namespace ProjectTool.Commands.Prefabs
{
    internal class PrefabsRestoreCommand : ICommand
    {
        public string Description => "Find all Prefabs that the project requires and add them to the given cache if they are missing.\nIf PREFABSFOLDER is not set, this will install the prefabs locally to the project.\nThis will require PACKAGETOOL being set.";

        public bool Parse(string[] _params) => false;

        /// <summary>
        /// SOURCE and the PACKAGETOOL options live in this static table, so their values persist
        /// across calls, including the re-run of Execute. The package tool path, prefabs folder and
        /// gmpm DLL come from CommandGlobals instead.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
        {
            // Target YYP
            { "SOURCE", CommandArg.Optional("Path to Source YYP. Can be omitted to use the project in memory") },
            { "PACKAGETOOLNPM", CommandArg.Optional("Override default path to PackageTool NPM") },
            { "PACKAGETOOLNODE", CommandArg.Optional("Override default path to PackageTool Node") },
            { "PACKAGETOOLREGISTRY", CommandArg.Optional("Set a specific Registry for PackageTool to use",
                                                         "https://packages.example") },
            { "PACKAGETOOLREGISTRYUSER", CommandArg.Optional("Username for PackageTool registry") },
            { "PACKAGETOOLREGISTRYPASS", CommandArg.Optional("Password for PackageTool registry") },
            { "PACKAGETOOLPACKAGEPATH", CommandArg.Optional("Path to PackageTool Packages. "
                                                            + "Will use a temp directory by default.") },
            { "PACKAGETOOLVERBOSE", CommandArg.Optional("Forward PackageTool Output", "FALSE") },
        };

        public Dictionary<string, ICommand> Commands => null;

        public Dictionary<string, CommandArg> Args => mArgs;

        /// <summary>
        /// Bundles the resolved settings so that both calls to CallPackageToolFind from Execute use
        /// the same values. Every string field except toolPath, the executable, becomes one
        /// key=value argument, and logOutput decides whether child output is echoed.
        /// </summary>
        class PackageToolArgs
        {
            public string toolPath;
            public string gmpm_dll;
            public string registry;
            public string user;
            public string pass;
            public string npm;
            public string node;
            public string packagePath;
            public string prefabsFolder;
            public bool logOutput;
        }

        public Task<bool> Execute()
        {
            // Android builds stop here, before any argument is read, and return false.
            if (OperatingSystem.IsAndroid())
            {
                ConsoleWriter.WriteLine("PREFABS RESTORE is not available on Android yet - it depends on a separate Node.js-based PackageTool and the GameMaker package registry, neither of which are part of the Android build.");
                return Task.FromResult(false);
            }

            string source = mArgs["SOURCE"].Value;
            string toolPath = CommandGlobals.PackageTool;
            string prefabsFoldr = CommandGlobals.PrefabsFolder;
            string pt_gmpm = CommandGlobals.GMPM_DLL;
            string pt_npm = mArgs["PACKAGETOOLNPM"].Value;
            string pt_node = mArgs["PACKAGETOOLNODE"].Value;
            string pt_registry = mArgs["PACKAGETOOLREGISTRY"].Value;
            string pt_user = mArgs["PACKAGETOOLREGISTRYUSER"].Value;
            string pt_pass = mArgs["PACKAGETOOLREGISTRYPASS"].Value;
            string pt_path = mArgs["PACKAGETOOLPACKAGEPATH"].Value;
            // Only the text TRUE, in any case, turns output forwarding on; the default FALSE and
            // any other value leave it off.
            bool pt_log = mArgs["PACKAGETOOLVERBOSE"].Value.ToUpper() == "TRUE";

            List<string> missingPrefabs = new List<string>();

            // Try Load to check for prefabs:
            LoadResult loadResult = null;
            // With no SOURCE, nothing is loaded here and the project already in memory is used.
            if (!string.IsNullOrWhiteSpace(source))
            {
                // ProjectDir is set before loading, and it is also the base for the default
                // prefabs folder further down.
                SolbeTec.DefaultMacros.ProjectDir = Path.GetDirectoryName(source);
                // Loads in VERSIONED format; source is passed by ref, so the loader may replace
                // the path.
                loadResult = ProjectLoader.Load(ref source, "VERSIONED");
                if (!loadResult.Success)
                {
                    // A failed load without a missing-prefab list is reported and ends the
                    // command. A failed load that lists missing prefabs carries on with that list,
                    // with duplicates removed, so they can be installed.
                    if (loadResult.MissingPrefabs == null)
                    {
                        Console.WriteLine(loadResult.Message);
                        return Task.FromResult(false);
                    }
                    else
                    {
                        missingPrefabs = loadResult.MissingPrefabs.Distinct().ToList();
                    }
                }
            }
            // Example: with no PACKAGETOOLPACKAGEPATH and a temp path of /tmp/, packages go under
            // /tmp/packagetool.
            if (string.IsNullOrWhiteSpace(pt_path))
            {
                pt_path = Path.Combine(Path.GetTempPath(), "packagetool");
            }
            // Without PREFABSFOLDER, prefabs go into a prefabs folder in ProjectDir. For example,
            // a source of /work/game/game.yyp gives /work/game/prefabs.
            if (string.IsNullOrWhiteSpace(prefabsFoldr))
            {
                prefabsFoldr = Path.Combine(SolbeTec.DefaultMacros.ProjectDir, "prefabs");
            }
            var toolArgs = new PackageToolArgs
            {
                toolPath = toolPath,
                gmpm_dll = pt_gmpm,
                registry = pt_registry,
                user = pt_user,
                pass = pt_pass,
                npm = pt_npm,
                node = pt_node,
                packagePath = pt_path,
                prefabsFolder = prefabsFoldr,
                logOutput = pt_log
            };
            // Ids here come only from a failed load. Without a tool path they are listed and the
            // scan continues. With one, a failed install ends with false.
            if (missingPrefabs.Any())
            {
                if (string.IsNullOrWhiteSpace(toolPath))
                {
                    Console.WriteLine("Specify path to PackageTool to automatically download and install these.");
                    foreach (string p in missingPrefabs)
                    {
                        Console.WriteLine(p);
                    }
                }
                else
                {
                    // CallPackageToolFind returns true only when every id now verifies. Execute
                    // then starts again, reloading SOURCE and repeating the defaults and scans
                    // against the updated folders.
                    if (CallPackageToolFind(missingPrefabs, toolArgs))
                    {
                        // Rerun:
                        return Execute();
                    }
                    return Task.FromResult(false);
                }
            }
            // The effect and font scans below need a project, so the command stops here if none is
            // loaded.
            if (ProjectLoader.Project == null)
            {
                Console.WriteLine("No project loaded");
                return Task.FromResult(false);
            }

            List<string> effects = new List<string>();
            // Collects raw effect names from code and room layers; the list can hold repeats, so
            // the loop below uses Distinct().
            FindEffectsInCode(effects);
            foreach (string f in effects.Distinct())
            {
                // Each name becomes a package id by appending it directly, with no separator, to
                // the fixed prefix.
                string p_id = "io.gamemaker.gm" + f;
                // missingPrefabs is also passed in, so dependency ids that a library fails to
                // locate while loading are appended to the same list.
                if (!VerifyPrefabAdded(p_id, prefabsFoldr, missingPrefabs))
                {
                    missingPrefabs.Add(p_id);
                }
            }
            // One SDF font is enough to require the shader package, so the loop stops at the
            // first. The whole check is skipped when that id is already listed.
            if (!missingPrefabs.Contains("io.gamemaker.sdfshaders"))
            {
                var fonts = ProjectInfo.UserProject.GetResourcesByType<GMFont>().Select(x => x as GMFont);
                foreach (var f in fonts)
                {
                    if (f.usesSDF)
                    {
                        string p_id = "io.gamemaker.sdfshaders";
                        if (!VerifyPrefabAdded(p_id, prefabsFoldr, missingPrefabs))
                        {
                            missingPrefabs.Add(p_id);
                        }
                        break;
                    }
                }
            }
            // The list is made distinct because LoadPrefabLibrary can append dependency ids that
            // are already present.
            if (missingPrefabs.Any())
            {
                var distinctPrefabs = missingPrefabs.Distinct().ToList();
                missingPrefabs = distinctPrefabs;
                // Without a tool path, the ids are only printed, and Execute still returns true
                // below.
                if (string.IsNullOrWhiteSpace(toolPath))
                {
                    Console.WriteLine("Specify path to PackageTool to automatically download and install these.");
                    foreach (string p in missingPrefabs)
                    {
                        Console.WriteLine(p);
                    }
                }
                else
                {
                    // With a tool, the result is whether every id verified after the install; this
                    // path does not re-run Execute.
                    return Task.FromResult(CallPackageToolFind(missingPrefabs, toolArgs));
                }
            }
            else
            {
                Console.WriteLine("No Missing Prefabs!");
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Wraps a value in double quotes using the Windows command-line escaping rules.
        /// Backslashes stay literal unless they come before a quote; there they are doubled and one
        /// more is added to escape the quote. A trailing run is doubled so it cannot escape the
        /// closing quote. Examples: a\"b becomes "a\\\"b", C:\dir\ becomes "C:\dir\\", and null
        /// becomes "".
        /// </summary>
        private static string QuoteArg(string _value)
        {
            var sb = new System.Text.StringBuilder("\"");
            // Counts a pending run of backslashes; it is written only once the next character
            // shows whether the run comes before a quote.
            int backslashes = 0;
            foreach (char ch in _value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    ++backslashes;
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(ch);
            }
            // The closing quote follows, so any trailing run is doubled.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Runs the tool's find command for all ids at once and blocks until it exits, then checks
        /// each id against the prefabs folder again. Example arguments: find package="a,b"
        /// path="/tmp/packagetool" installall=true prefabsfolder="/p/prefabs". When set, registry,
        /// username, password, npm, node and gmpm_dll are inserted in that order before path.
        /// </summary>
        private static bool CallPackageToolFind(List<string> _missingPrefabs, PackageToolArgs _tool)
        {
            // Find <packages 'comma delim'> registry=<registry> [username=<username> password=<password>]:
            string args = "find ";
            // All ids travel in one comma-joined value with no spaces.
            args += "package=" + QuoteArg(string.Join(',', _missingPrefabs)) + " ";

            if (!string.IsNullOrWhiteSpace(_tool.registry))
            {
                args += "registry=" + QuoteArg(_tool.registry) + " ";
            }

            if (!string.IsNullOrWhiteSpace(_tool.user))
            {
                args += "username=" + QuoteArg(_tool.user) + " ";
            }

            if (!string.IsNullOrWhiteSpace(_tool.pass))
            {
                args += "password=" + QuoteArg(_tool.pass) + " ";
            }

            if (!string.IsNullOrWhiteSpace(_tool.npm))
            {
                args += "npm=" + QuoteArg(_tool.npm) + " ";
            }

            if (!string.IsNullOrWhiteSpace(_tool.node))
            {
                args += "node=" + QuoteArg(_tool.node) + " ";
            }

            if (!string.IsNullOrWhiteSpace(_tool.gmpm_dll))
            {
                args += "gmpm_dll=" + QuoteArg(_tool.gmpm_dll) + " ";
            }

            // path and prefabsfolder are always passed and always quoted; Execute fills both with
            // defaults when they are not given.
            args += "path=" + QuoteArg(_tool.packagePath) + " ";
            args += "installall=true ";
            args += "prefabsfolder=" + QuoteArg(_tool.prefabsFolder) + " ";

            // Only the echoed copy is masked, for example to password="****"; the real password
            // still goes to the process. The Replace matches the exact quoted form built above.
            string shownArgs = args;
            if (!string.IsNullOrWhiteSpace(_tool.pass))
            {
                shownArgs = shownArgs.Replace("password=" + QuoteArg(_tool.pass), "password=\"****\"");
            }
            Console.WriteLine("EXEC PACKAGE TOOL: " + shownArgs);
            // use process object to write to stdout:
            var procStartInfo = new System.Diagnostics.ProcessStartInfo(_tool.toolPath, args);

            // UseShellExecute must be false in order to redirect the output.
            procStartInfo.UseShellExecute = false;
            // Both streams are redirected and drained asynchronously so the child cannot stall on
            // a full pipe. The handlers drop each line unless logOutput is set.
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = true;

            var outProc = new System.Diagnostics.Process() { StartInfo = procStartInfo };
            outProc.OutputDataReceived += (sender, args) =>
            {
                if (_tool.logOutput)
                {
                    Console.Out.WriteLine(args.Data);
                }
            };
            outProc.ErrorDataReceived += (sender, args) =>
            {
                if (_tool.logOutput)
                {
                    Console.Error.WriteLine(args.Data);
                }
            };

            // The async reads can only begin after Start. WaitForExit() has no timeout, and the
            // exit code is never read.
            outProc.Start();
            outProc.BeginOutputReadLine();
            outProc.BeginErrorReadLine();
            outProc.WaitForExit();

            // Work out if anything's still missing:
            List<string> foundMissing = new List<string>();
            // foundMissing is also the list VerifyPrefabAdded appends unlocated dependency ids to,
            // so it can hold ids not requested here; Distinct is applied when printing.
            foreach (string p in _missingPrefabs)
            {
                if (!VerifyPrefabAdded(p, _tool.prefabsFolder, foundMissing))
                {
                    foundMissing.Add(p);
                }
            }
            if (foundMissing.Any())
            {
                Console.WriteLine("Still Missing Prefabs");
                foreach (string p in foundMissing.Distinct())
                {
                    Console.WriteLine(p);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attaches the package described by _meta to the current project through
        /// Service.AddPrefabProject, using the central prefab paths. On success, the loaded project
        /// is stored on _meta and FindExports runs on it. On an aggregate loading failure, the id
        /// of each prefab that could not be located is appended to _missingPrefabs; other failures
        /// add nothing. VerifyPrefabAdded reads _meta.Project right after this returns, so only a
        /// success reported before the return counts.
        /// </summary>
        private static void LoadPrefabLibrary(PrefabMetadata _meta, List<string> _missingPrefabs)
        {
            var settings = new SerialiserSettings(true, true);
            Service.AddPrefabProject(ProjectInfo.Current, _meta.PackageIdAndVersion, ProjectInfo.PrefabCentralPaths, settings, false, success =>
            {
                _meta.Project = success.LoadedObject;
                _meta.FindExports(success.LoadedObject);
            }, failure =>
            {
                if (failure.Exception is SolbeTec.Resources.YYPSerialiser.ExceptionTypes.YYPSerialiserLoadingAggregateException collection)
                {
                    var prefabEx = collection.Exceptions.Where(x => x is SolbeTec.Resources.Prefabs.PrefabLocatorException).Select(x => x as SolbeTec.Resources.Prefabs.PrefabLocatorException);
                    foreach (var item in prefabEx)
                    {
                        _missingPrefabs.Add(item.PrefabId);
                    }
                }
            });
        }

        /// <summary>
        /// Reads prefab.json from one package folder and points PathToYYP at PackageId-Version.yyp
        /// in that folder; for example, id pkg and version 1.2.0 give pkg-1.2.0.yyp. An exception
        /// is logged as debug info and gives null, as does a null result from the service, so
        /// callers only need a null check.
        /// </summary>
        private static PrefabMetadata LoadPrefabMetadata(string _folder)
        {
            var path = FileIO.PathCombine(_folder, "prefab.json");
            try
            {
                var settings = new SerialiserSettings(true, true);
                var meta = Service.LoadPrefabMetadataFile(path, true, settings);

                if (meta != null)
                {
                    meta.PathToYYP = FileIO.PathCombine(_folder, meta.PackageId + "-" + meta.Version + ".yyp");
                    return meta;
                }
            }
            catch (Exception x)
            {
                MessageIO.ShowDebugInfo("Exception while trying to obtain Prefab Metadata from file '" + path + "': " + x.Message);
            }
            return null;
        }

        /// <summary>
        /// Treats each subfolder of _path as one package and returns the metadata of those whose
        /// prefab.json loads. Folders that fail are skipped, and a null folder listing gives an
        /// empty list.
        /// </summary>
        public static List<PrefabMetadata> GetPrefabMetadatasFrom(string _path)
        {
            var metadatas = new List<PrefabMetadata>();
            var packages = FileIO.GetFolderNamesFromFolder(_path);
            if (packages != null)
            {
                foreach (var package in packages)
                {
                    var meta = LoadPrefabMetadata(package);
                    if (meta != null)
                    {
                        metadatas.Add(meta);
                    }
                }
            }
            return metadatas;
        }

        /// <summary>
        /// Returns true at once when the user project already has a prefab project with this
        /// package id. Otherwise it searches disk: with no user project, finding matching metadata
        /// is enough. With a user project, the library must load and is then added as a forced
        /// reference. Both folders are scanned again from disk on every call.
        /// </summary>
        public static bool VerifyPrefabAdded(string _prefabId, string _localPrefabFolder, List<string> _missingPrefabs)
        {
            if (ProjectInfo.UserProject == null || !ProjectInfo.UserProject.PrefabProjects().Any(_x => _x.PrefabPackageId() == _prefabId))
            {
                // Add additional locations to look for Prefab metadata.
                Dictionary<string, List<PrefabMetadata>> _stores = new Dictionary<string, List<PrefabMetadata>>();
                _stores.Add(ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, GetPrefabMetadatasFrom(ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath));
                // TryAdd skips the local folder when its path is the same key as the environment
                // folder, so that location is not scanned twice; keys compare case-sensitively.
                _stores.TryAdd(_localPrefabFolder, GetPrefabMetadatasFrom(_localPrefabFolder));

                foreach (var metadatas in _stores)
                {
                    foreach (var meta in metadatas.Value)
                    {
                        // An id matches either the bare package id or the id-and-version form, and
                        // the first match found wins.
                        if (meta.PackageIdAndVersion == _prefabId ||
                            meta.PackageId == _prefabId)
                        { // Found it
                            if (ProjectInfo.UserProject == null)
                            {
                                return true;
                            }
                            LoadPrefabLibrary(meta, _missingPrefabs);
                            // A null Project means loading failed; any dependency ids it could not
                            // locate are already in _missingPrefabs.
                            if (meta.Project == null)
                            {
                                return false;
                            }
                            ProjectInfo.UserProject?.AddForcedPrefabReference(meta.Project);
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        private static void AddEffectsFromString(string _str, ref List<string> _prefabs)
        {
            char[] newLine = ['\n', '\r'];
            int strLength = _str.Length;

            int index = 0;
            // Text with no fx_create at all skips the comment scan.
            index = _str.IndexOf("fx_create", index);
            if (index == -1)
            {
                return; // Early exit!
            }

            List<int> referenceIndices = new List<int>();
            int searchIndex = 0;
            while ((searchIndex = _str.IndexOf("/*", searchIndex)) != -1)
            {
                referenceIndices.Add(searchIndex);
                searchIndex += 2;
                searchIndex = _str.IndexOf("*/", searchIndex);

                if (searchIndex == -1)
                {
                    referenceIndices.Add(strLength);
                    break;
                }
                else
                {
                    referenceIndices.Add(searchIndex);
                }
            }

            do
            {
                bool inWord = false;
                // Check we haven't found an incidence of the .fx_create within a word:
                if (index > 0)
                {
                    // The character before the 9-character token and the one right after it must
                    // not be a letter, digit or underscore.
                    char prevChar = _str[index - 1];
                    if ((prevChar >= 'a' && prevChar <= 'z') || (prevChar >= 'A' && prevChar <= 'Z') ||
                        (prevChar >= '0' && prevChar <= '9') || prevChar == '_')
                    {
                        inWord = true; // In middle of a word, forget it
                    }
                }
                if (!inWord && _str.Length > (index + 9))
                {
                    char nextChar = _str[index + 9];
                    if ((nextChar >= 'a' && nextChar <= 'z') || (nextChar >= 'A' && nextChar <= 'Z') ||
                        (nextChar >= '0' && nextChar <= '9') || nextChar == '_')
                    {
                        inWord = true; // In middle of a word, forget it
                    }
                }

                // index now points just past the token, and every check below uses that position.
                index += 9;

                if (!inWord)
                {
                    // Is this in a block comment?
                    int idx = 0;
                    for (; idx < referenceIndices.Count; idx += 2)
                    {
                        if (index > referenceIndices[idx] && index < referenceIndices[idx + 1])
                        {
                            break;
                        }
                    }
                    // Reached only when no pair contained the position.
                    if (idx >= referenceIndices.Count)
                    {
                        // Not inside block comment
                        // Check for a preceding single line comment on the same line:
                        searchIndex = _str.LastIndexOfAny(newLine, index);
                        if (searchIndex == -1)
                        {
                            searchIndex = 0;
                        }

                        // Looks for // only between the start of the token's line and the token.
                        // The line start is the last line break before the token, or 0 on the
                        // first line.
                        searchIndex = _str.IndexOf("//", searchIndex, index - searchIndex);

                        if (searchIndex == -1)
                        {
                            // tidyExit ends both parsing loops once the literal is taken or the
                            // syntax stops matching.
                            bool tidyExit = false;
                            while (!tidyExit && index < strLength)
                            {
                                // I'm going to run with the assumption that '(' should be next, then '"' with anything else being weird
                                // Not 100% on this, though. fx_create might have brackets a bit like functions:
                                if (_str[index] == '(')
                                {
                                    ++index; // skip this char
                                             // next
                                    while (!tidyExit && index < strLength)
                                    {
                                        if (_str[index] == '"')
                                        {
                                            ++index; // skip this char
                                            int start_del = index;
                                            while (index < strLength)
                                            {
                                                if (_str[index] == '"')
                                                {
                                                    // No escape sequences are handled, so the first
                                                    // double quote ends the name, and an empty literal
                                                    // adds an empty name.
                                                    string pref = _str.Substring(start_del, index - start_del);
                                                    if (!_prefabs.Contains(pref))
                                                    {
                                                        _prefabs.Add(pref);
                                                    }
                                                    tidyExit = true;
                                                    break;
                                                }
                                                else if (_str[index] == '\r' || _str[index] == '\n')
                                                {
                                                    // A line break before the closing quote drops the
                                                    // call.
                                                    tidyExit = true;
                                                    break;
                                                }
                                                ++index;
                                            }
                                        }
                                        else if (_str[index] == ' ')
                                        {
                                            // Only plain spaces are skipped; a tab or any other
                                            // character ends parsing of this call.
                                            ++index; // skip this char
                                            continue;
                                        }
                                        else
                                        {
                                            tidyExit = true;
                                            break;
                                        }
                                    }
                                }
                                else if (_str[index] == ' ')
                                {
                                    ++index; // skip this char
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // else we're in a block comment
                }

                // Searching resumes where parsing stopped, so argument text already consumed is
                // not searched again; -1 ends the loop.
                searchIndex = _str.IndexOf("fx_create", index);
                index = searchIndex;

            }
            while (index != -1);
        }

        /// <summary>
        /// Feeds the code files the user project points to into AddEffectsFromString. These are
        /// scripts, room creation code, creation code of instances that are not ignored, object
        /// event code and timeline moment code. Paths that do not exist are skipped.
        /// </summary>
        private static void FindEffectsInCode(List<string> _effects)
        {
            foreach (var script in ProjectInfo.UserProject.GetResourcesByType<GMScript>().Select(x => x as GMScript))
            {
                string path = script.GetFullScriptPath();
                if (FileIO.CheckFileExists(path))
                {
                    string str = FileIO.ReadTextFile(path);
                    AddEffectsFromString(str, ref _effects);
                }
            }
            foreach (var room in ProjectInfo.UserProject.GetResourcesByType<GMRoom>().Select(x => x as GMRoom))
            {
                if (!string.IsNullOrWhiteSpace(room.creationCodeFile))
                {
                    // Room and instance creation code paths are resolved against the room's
                    // project folder.
                    string path = room.GetFullCreationCodePath(room.project.pathToProjectFolder, null);
                    if (FileIO.CheckFileExists(path))
                    {
                        string str = FileIO.ReadTextFile(path);
                        AddEffectsFromString(str, ref _effects);
                    }
                }
                foreach (var instance in room.AllInstances())
                {
                    if (!instance.ignore && instance.hasCreationCode)
                    {
                        string path = instance.GetFullCreationCodePath(room.project.pathToProjectFolder, null);
                        if (FileIO.CheckFileExists(path))
                        {
                            string str = FileIO.ReadTextFile(path);
                            AddEffectsFromString(str, ref _effects);
                        }
                    }
                }
                foreach (var layer in room.layers)
                {
                    // Layer effect types go straight into the list, without the prefix or the
                    // repeat check the code scan applies. Blank values and "none" are skipped.
                    if (!string.IsNullOrWhiteSpace(layer.effectType) && ("none" != layer.effectType))
                    {
                        _effects.Add(layer.effectType);
                    }
                }
            }
            foreach (var obj in ProjectInfo.UserProject.GetResourcesByType<GMObject>().Select(x => x as GMObject))
            {
                foreach (GMEvent ev in obj.eventList)
                {
                    string path = ev.GetFullCodePath();
                    if (FileIO.CheckFileExists(path))
                    {
                        string str = FileIO.ReadTextFile(path);
                        AddEffectsFromString(str, ref _effects);
                    }
                }
            }
            foreach (var tl in ProjectInfo.UserProject.GetResourcesByType<GMTimeline>().Select(x => x as GMTimeline))
            {
                foreach (var mm in tl.momentList)
                {
                    string path = mm.evnt.GetFullCodePath();
                    if (FileIO.CheckFileExists(path))
                    {
                        string str = FileIO.ReadTextFile(path);
                        AddEffectsFromString(str, ref _effects);
                    }
                }
            }
        }
    }
}
