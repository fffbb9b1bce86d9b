/*
 * Validates project and per-platform build settings, writes the JSON files a build reads, and
 * launches the build tool as a tracked process. Setting BuildActive drives the build lifecycle:
 * leaving an idle state snapshots the macros into Macros and draws a new DestRandom, and returning
 * from an active state unmaps any subst drives, clears Macros and raises the finish commands.
 * CreateDefaultEnvironment builds its key/value map from that snapshot, optionally swapping long
 * paths for subst drive letters first. WriteToBuildFile or WriteToCronusBuildFile then passes the
 * map to the tool. The tool's completion handler resets BuildActive and BuildProcess. Platform
 * checks report problems to the console and dialogs, and several set RequiresSubst, which
 * CreateDefaultEnvironment reads later.
 */
using System;
using System.Collections.Generic;
using Core.CoreOS.System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.Resources;
using SolbeTec.Runtime;
using Core.CoreOS.FileAPI;
using Build.Resources;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.User;
using SolbeTec.Plugins.ErrorParsing;



namespace SolbeTec.Plugins.Build
{
    internal static partial class Common
    {
        /// <summary>
        /// Holds the one configuration-problem warning shown by ShowAndroidMessage. While it is
        /// non-null, further Android warnings get no new dialog. It returns to null when the dialog
        /// is destroyed.
        /// </summary>
        public static MessageDialog AndroidMessage;
        /// <summary>
        /// Single-instance guard for the legal information prompt in CheckSwitch2PlatformSettings,
        /// cleared when that dialog is destroyed.
        /// </summary>
        public static ConfirmDialog Switch2Confirm;
        /// <summary>
        /// Single-instance guard for the same prompt in CheckSwitchPlatformSettings, cleared when
        /// that dialog is destroyed.
        /// </summary>
        public static ConfirmDialog SwitchConfirm;

        /// <summary>
        /// Reserved words that HasReservedKeyword compares, case-sensitively and whole-word,
        /// against each dot-separated segment of the package name parts.
        /// </summary>
        static readonly string[] s_javaKeywords =
        {
            "abstract", "assert", "boolean", "break", "byte", "case", "catch", "char", "class", "const",
            "continue", "default", "do", "double", "else", "enum", "extends", "final", "finally", "float",
            "for", "goto", "if", "implements", "import", "instanceof", "int", "interface", "long", "native",
            "new", "package", "private", "protected", "public", "return", "short", "static", "strictfp", "super",
            "switch", "synchronized", "this", "throw", "throws", "transient", "try", "void", "volatile", "while",
            "false", "null", "true"
        };

        /// <summary>
        /// Writes targetoptions.json for the selected Android device. The manager's saved data
        /// holds "User" and "Auto" device maps, and a user entry wins over an auto-detected one
        /// with the same name. When neither exists, an empty map is written that holds only the
        /// runtime. Example: a device "dev1" found only under "Auto" gives that entry plus
        /// "runtime".
        /// </summary>
        public static void WriteAndroidTargetOptions(string runtime)
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("android");
            var platformTargetInfo = manager.Save();

            // A missing "User" or "Auto" section becomes an empty map, so the device lookups below
            // need no extra key checks.
            var userDevices = platformTargetInfo.ContainsKey("User") ? platformTargetInfo["User"] as Dictionary<string, object> : new Dictionary<string, object>();
            var autoDevices = platformTargetInfo.ContainsKey("Auto") ? platformTargetInfo["Auto"] as Dictionary<string, object> : new Dictionary<string, object>();

            var toWrite = userDevices.ContainsKey(User.TargetManager.Device) ? userDevices[User.TargetManager.Device] as Dictionary<string, object> : null;
            if (toWrite == null)
                toWrite = autoDevices.ContainsKey(User.TargetManager.Device) ? autoDevices[User.TargetManager.Device] as Dictionary<string, object> : new Dictionary<string, object>();

            // The runtime is added to the chosen entry and overwrites any "runtime" key it already
            // had.
            toWrite["runtime"] = runtime;

            string cfg = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(toWrite);

            // The cache folder may not exist before the first build, so it is created before
            // writing; File.WriteAllLines replaces any earlier file.
            FileIO.CreateFolder(SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(TargetOptions));
            File.WriteAllLines(TargetOptions, new List<string> { cfg });
        }

        /// <summary>
        /// Checks whether any dot separated part of the string is a reserved Java keyword
        /// </summary>
        public static bool HasReservedKeyword(string _string)
        {
            // StringSplitOptions.None keeps empty segments, so "com..x" yields an empty part, and
            // an empty part is never a keyword.
            string[] parts = _string.Split(new char[] { '.' }, StringSplitOptions.None);
            bool hasKeyword = false;
            // The |= keeps scanning every part, and the result is true when any segment equals a
            // keyword exactly. Example: "com.example.int" gives true, but "com.Int" gives false.
            foreach (string part in parts)
                hasKeyword |= s_javaKeywords.Contains(part);

            return hasKeyword;
        }

        public static bool StartsOrEndsWithBadCharacters(string _string)
        {
            // True for a leading dot, a trailing dot or a leading digit: ".game", "game." and
            // "2game" all return true.
            return _string.StartsWith(".") || _string.EndsWith(".") || char.IsNumber(_string, 0);
        }

        public static bool CheckAndroidPlatformSettings()
        {
            // The checks run in a fixed order and stop at the first failure. Each failure reports
            // to the console, opens the relevant editor and shows a warning dialog before
            // returning false.
            AndroidPreferences prefs = Preferences.android_preferences;

            // The SDK counts as present when its folder contains a platform-tools directory. A
            // blank path fails before any file system call, because || short-circuits.
            if (String.IsNullOrWhiteSpace(prefs.sdk_location) ||
                FileSystem.DirectoryExists(SolbeTec.Core.Utils.FileAPIPath.Combine(prefs.sdk_location, "platform-tools"), null, null).wait() != FileError.OK)
            {
                ReportAndroidPrefsProblem("Build_AndroidSDK_NotFound", "machine.Platform Settings.Android.Paths.sdk_location");
                return false;
            }

            // The NDK is checked only for the YYC runtime, so other runtimes skip straight to the
            // JDK check.
            if (User.TargetManager.Runtime == "YYC")
            {
                if (String.IsNullOrWhiteSpace(prefs.ndk_location) ||
                    FileSystem.DirectoryExists(SolbeTec.Core.Utils.FileAPIPath.Combine(prefs.ndk_location, "build"), null, null).wait() != FileError.OK)
                {
                    ReportAndroidPrefsProblem("Build_AndroidNDK_NotFound", "machine.Platform Settings.Android.Paths.ndk_location");
                    return false;
                }
            }

            // The JDK path itself must be an existing directory; no subfolder inside it is probed.
            if (String.IsNullOrWhiteSpace(prefs.jdk_location) ||
                FileSystem.DirectoryExists(prefs.jdk_location, null, null).wait() != FileError.OK)
            {
                ReportAndroidPrefsProblem("Build_AndroidJDK_NotFound", "machine.Platform Settings.Android.Paths.jdk_location");
                return false;
            }

            // A keystore file is required for every Android build that reaches this point, whether
            // it runs or packages.
            if (String.IsNullOrWhiteSpace(prefs.keystore.filename) ||
                FileSystem.FileExists(prefs.keystore.filename, null, null).wait() != FileError.OK)
            {
                ReportAndroidPrefsProblem("Build_Android_NoKeystore", "machine.Platform Settings.Android.Keystore");
                return false;
            }

            GMAndroidOptions options = GetPlatformOptions<GMAndroidOptions>();

            // Fails only when armv7, x86_64 and arm64 are all disabled; any single one of them is
            // enough.
            if (!options.option_android_arch_armv7 && !options.option_android_arch_x86_64 && !options.option_android_arch_arm64)
            {
                ReportAndroidOptionsProblem(options, "Build_Android_NoArchs", "game.Android.General.Build Settings.Architecture");
                return false;
            }

            // Each of the three package name parts must start with an ASCII letter, contain no
            // reserved segment, and neither begin nor end with a dot. Example: domain "com",
            // company "acme", product "new" fails, because "new" is reserved.
            if (!Regex.IsMatch(options.option_android_package_domain, "^[a-zA-Z]")
                || !Regex.IsMatch(options.option_android_package_company, "^[a-zA-Z]")
                || !Regex.IsMatch(options.option_android_package_product, "^[a-zA-Z]")
                || HasReservedKeyword(options.option_android_package_domain)
                || HasReservedKeyword(options.option_android_package_company)
                || HasReservedKeyword(options.option_android_package_product)
                || StartsOrEndsWithBadCharacters(options.option_android_package_domain)
                || StartsOrEndsWithBadCharacters(options.option_android_package_company)
                || StartsOrEndsWithBadCharacters(options.option_android_package_product))
            {
                ReportAndroidOptionsProblem(options, "android_package_name_invalid", "game.Android.General.Product Information");
                return false;
            }

            // The support library and the compile, minimum and target SDK values only need to be
            // non-blank here; their contents are not parsed.
            if (String.IsNullOrWhiteSpace(options.option_android_support_lib)
                || String.IsNullOrWhiteSpace(options.option_android_compile_sdk)
                || String.IsNullOrWhiteSpace(options.option_android_minimum_sdk)
                || String.IsNullOrWhiteSpace(options.option_android_target_sdk))
            {
                ReportAndroidOptionsProblem(options, "android_build_settings_invalid", "game.Android.General.Build Settings");
                return false;
            }

            // included files must not be placed at the root of the Android assets folder
            if (ProjectInfo.Current.IncludedFiles.Find(res =>
                    FileIO.ResourceReferencePath(res.filePath).StartsWith("datafiles/assets/") ||
                    "datafiles/assets" == FileIO.ResourceReferencePath(res.filePath)) != null)
            {
                // The included files editor opens before the warning, so the offending entry is
                // already on screen when the message appears.
                Command.execute("open_included_files_editor");
                ShowAndroidMessage("android_build_includedfiles_has_assets_root");
                return false;
            }

            // dynamic texture groups must not be placed at the root of the Android assets folder
            if (ProjectInfo.Current.TextureGroups.Find(res =>
                    FileIO.ResourceReferencePath(res.directory).StartsWith("assets/") ||
                    "assets" == FileIO.ResourceReferencePath(res.directory)) != null)
            {
                Command.execute("manage_texture_groups");
                ShowAndroidMessage("android_build_dynamic_texturegroup_has_assets_root");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared failure path for machine preference problems. It writes a console error whose {0}
        /// placeholder receives "open_prefs_tree,&lt;pref path&gt;", opens the preferences tree at
        /// that path, and shows the warning dialog with the same message key.
        /// </summary>
        private static void ReportAndroidPrefsProblem(string _messageKey, string _prefPath)
        {
            String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString(_messageKey);
            StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + strMessage, "open_prefs_tree," + _prefPath);
            Command.execute("open_prefs_tree", _prefPath);
            ShowAndroidMessage(_messageKey);
        }

        /// <summary>
        /// Same pattern as ReportAndroidPrefsProblem but for project options: the console argument
        /// names the Android options editor and option path, and the editor opens on the given
        /// options resource.
        /// </summary>
        private static void ReportAndroidOptionsProblem(GMAndroidOptions _options, string _messageKey, string _optionPath)
        {
            String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString(_messageKey);
            StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + strMessage, "open_options_editor,Android,,," + _optionPath);
            Command.execute("open_options_editor", new List<ResourceBase> { _options }, null, null, _optionPath);
            ShowAndroidMessage(_messageKey);
        }

        /// <summary>
        /// Shows at most one warning at a time. A failure while the dialog is still open gets only
        /// the console line and the editor jump made by the caller.
        /// </summary>
        private static void ShowAndroidMessage(string _messageKey)
        {
            if (AndroidMessage == null)
            {
                AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", _messageKey, null, true);
                // Clearing the field on destroy lets the next failure show a new dialog.
                AndroidMessage.OnDestroyed.DoEveryTime(_ => AndroidMessage = null);
            }
        }

        /// <summary>
        /// Returns the highest API level among "platforms" subfolders whose names split on '-' into
        /// exactly two parts, e.g. "android-33" gives 33. Names with more parts, such as
        /// "android-33-ext4", are skipped, as are names with a non-numeric suffix. If nothing
        /// matches or the listing fails, the result is 0.
        /// </summary>
        public static int GetAndroidSDKLatestVersion(string pathToSdk)
        {
            int largestVersion = 0;
            // wait() blocks until the listing callback has run, so largestVersion is final when it
            // is returned.
            FileSystem.GetDirectoryEntries(Path.Combine(pathToSdk, "platforms"), SearchOption.TopDirectoryOnly,
                (_result, _userData) =>
                {
                    foreach (string entry in (string[])_result)
                    {
                        string[] parts = entry.Split('-');
                        int version;
                        if (parts.Length == 2 && int.TryParse(parts[1], out version) && version > largestVersion)
                            largestVersion = version;
                    }
                },
                (_result, _message, _userData) =>
                {
                }).wait();

            return largestVersion;
        }

        /// <summary>
        /// Reads &lt;sdk&gt;/&lt;tools&gt;/source.properties and returns the text after the first
        /// "Pkg.Revision=" line, with trailing whitespace removed. Example: "Pkg.Revision=26.1.1 "
        /// gives "26.1.1". A missing file or key leaves "0.0.0", and a blank _pathToSDK falls back
        /// to the Android SDK preference.
        /// </summary>
        public static string GetAndroidSDKToolsVersion(string _pathToSDK = "", string _tools = "tools")
        {
            string versionString = "0.0.0";
            if (String.IsNullOrWhiteSpace(_pathToSDK))
                _pathToSDK = Preferences.android_preferences.sdk_location;

            FileSystem.ReadText(SolbeTec.Core.Utils.FileAPIPath.Combine(_pathToSDK, _tools, "source.properties"),
                (_r, _ud) =>
                {
                    if (_r is string)
                    {
                        using (StringReader reader = new StringReader(_r as string))
                        {
                            const string revisionKey = "Pkg.Revision=";
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.StartsWith(revisionKey))
                                {
                                    versionString = line.Substring(revisionKey.Length).TrimEnd();
                                    // This return leaves only the callback, which stops reading at
                                    // the first matching line.
                                    return;
                                }
                            }
                        }
                    }
                },
                (_r, _msg, _ud) =>
                {
                }).wait();

            return versionString;
        }

        /// <summary>
        /// Setting this property drives the build lifecycle: every assignment goes through
        /// UpdateBuildStatus before the new value is stored.
        /// </summary>
        internal static eBuildType BuildActive
        {
            get => mBuildActive;
            set
            {
                // lock uses the Mutex instance only as a monitor object, which serializes
                // concurrent setters so each transition sees a consistent previous state.
                lock (mBuildMutex)
                {
                    // UpdateBuildStatus must run before the assignment, because it reads
                    // mBuildActive as the old state.
                    UpdateBuildStatus(value);
                    mBuildActive = value;
                }
            }
        }

        /// <summary>
        /// Assigning notifies the IDE. A non-null previous process triggers EndBuildProcess, and a
        /// non-null new one triggers BeginBuildProcess, so swapping processes ends then begins, and
        /// setting null only ends. The previous process itself is not terminated here.
        /// </summary>
        internal static SolbeTec.Core.Utils.CmdProcess BuildProcess
        {
            get => mBuildProcess;
            set
            {
                if (mBuildProcess != null)
                    IDE.EndBuildProcess();
                mBuildProcess = value;
                if (mBuildProcess != null)
                    IDE.BeginBuildProcess();
            }
        }

        /// <summary>
        /// Read by LogRunAnalytic to choose between the debug and run analytics.
        /// </summary>
        internal static bool IsDebug { get; set; }


        // variable access

        static String AssetCompilerMacroKey
        {
            // Strips "${" and "}" to give the bare name used to look up and replace Macros
            // entries: "${asset_compiler_cache_directory}" becomes
            // "asset_compiler_cache_directory".
            get { return "${asset_compiler_cache_directory}".Replace("${", "").Replace("}", ""); }
        }

        static String TempDirectoryMacroKey
        {
            // Bare name "temp_directory", used for Macros lookups and subst mapping.
            get { return "${temp_directory}".Replace("${", "").Replace("}", ""); }
        }

        static String RuntimeLocationMacroKey
        {
            // Bare name "runtimeLocation", used for Macros lookups and subst mapping.
            get { return "${runtimeLocation}".Replace("${", "").Replace("}", ""); }
        }

        internal static String ProjectFullFilename
        {
            // Expanded on every read rather than taken from the Macros snapshot.
            get { return MacroExpansion.Expand("${project_full_filename}"); }
        }


        internal static String ProjectName
        {
            // Also expanded on every read; DestFolder uses it with spaces replaced by underscores.
            get { return MacroExpansion.Expand("${project_name}"); }
        }

        /// <summary>
        /// Builds &lt;temp&gt;/&lt;project&gt;_&lt;DestRandom in hex&gt;_&lt;runtime&gt;,
        /// preferring the snapshot temp directory, which may be a subst drive. Example: project "My
        /// Game", DestRandom 255 and runtime "VM" give "My_Game_FF_VM" under the temp folder.
        /// DestRandom is redrawn at each build start, so each build gets a new folder name.
        /// </summary>
        internal static String DestFolder(string runtime)
        {
            // The unexpanded macro is the fallback; the Expand call below resolves it when no
            // snapshot value exists.
            var tempDirMacro = "${temp_directory}";
            if (Macros != null)
            {
                var dir = "";
                if (Macros.TryGetValue(TempDirectoryMacroKey, out dir))
                    tempDirMacro = dir;
            }

            return SolbeTec.Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine(tempDirMacro,
                ProjectName.Replace(" ", "_") + "_" + DestRandom.ToString("X") + "_" + runtime));
        }

        /// <summary>
        /// The snapshot value comes first, so after subst mapping this returns a drive path such as
        /// "T:/". Without a snapshot, the macro is expanded on the spot.
        /// </summary>
        internal static String TempDirectory
        {
            get
            {
                if (Macros != null)
                {
                    var dir = "";
                    if (Macros.TryGetValue(TempDirectoryMacroKey, out dir))
                        return dir;
                }

                //GameMaker hasn't been built yet, so the dictionary isn't initialised - do it manually
                return SolbeTec.Core.Utils.MacroExpansion.Expand("${temp_directory}");
            }
        }
        /// <summary>
        /// Reads the macro expansion directly instead of the Macros snapshot, so it does not pick
        /// up a subst drive letter stored there.
        /// </summary>
        internal static String TempDirectoryUnmapped
        {
            get
            {
                return SolbeTec.Core.Utils.MacroExpansion.Expand("${temp_directory}");
            }
        }

        /// <summary>
        /// Like TempDirectory: the snapshot value, possibly subst-mapped, wins over the live
        /// expansion of ${runtimeLocation}.
        /// </summary>
        internal static String RuntimeLocation
        {
            get
            {
                if (Macros != null)
                {
                    var dir = "";
                    if (Macros.TryGetValue(RuntimeLocationMacroKey, out dir))
                        return dir;
                }

                //GameMaker hasn't been built yet, so the dictionary isn't initialised - do it manually
                return SolbeTec.Core.Utils.MacroExpansion.Expand("${runtimeLocation}");
            }
        }
        /// <summary>
        /// macros.json in the per-project asset compiler cache. WriteMacros writes it, and
        /// CreateDefaultEnvironment passes its path as "macros".
        /// </summary>
        internal static String CurrentMacrosPath
        {
            get { return SolbeTec.Core.Utils.FileAPIPath.Combine(AssetCompileCache, "macros.json"); }
        }

        /// <summary>
        /// Gets the path to the options.ini file
        /// </summary>
        internal static String OptionsIniPath(string runtime)
        {
            // The file lives in the current DestFolder, so its location changes whenever
            // DestRandom is redrawn.
            return SolbeTec.Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), "options.ini");
        }

        /// <summary>
        /// Gets the path to the preferences.json file
        /// </summary>
        internal static String PreferencesPath
        {
            get { return SolbeTec.Core.Utils.FileAPIPath.Combine(AssetCompileCache, "preferences.json"); }
        }

        /// <summary>
        /// Gets the path to the targetoptions.json file
        /// </summary>
        internal static String TargetOptions
        {
            // Shared by every Write*TargetOptions method, each of which creates the folder before
            // writing.
            get { return SolbeTec.Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine(AssetCompileCache,"targetoptions.json")); }
        }

        internal static String AssetCompileCache
        {
            get
            {
                // The cache root combined with the per-project folder name, both expanded on each
                // read rather than taken from Macros.
                return SolbeTec.Core.Utils.MacroExpansion.Expand(FileAPIPath.Combine("${asset_compiler_cache_directory}",
                    "${project_cache_directory_name}"));
            }
        }

        internal static string UserDirectory
        {
            get { return SolbeTec.Core.Utils.MacroExpansion.Expand("${user_directory}"); }
        }

        /// <summary>
        /// Gets the build filename.
        /// </summary>
        internal static String BuildFilename
        {
            // Expanded from ${temp_directory} on each read rather than read from the Macros
            // snapshot.
            get { return SolbeTec.Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine("${temp_directory}", "build.bff")); }
        }

        internal static String Verbose
        {
            get
            {
                // The bool becomes "True" or "False" through ToString.
                var show = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowVerboseCommands", false);

                return show.ToString();
            }
        }

        /// <summary>
        /// Test runs are logged under their actual platform. Debug runs also send an event with
        /// platform, runtime, device and project name. Every call adds the platform to a profile
        /// list as a one-element array string, e.g. [ "Linux" ].
        /// </summary>
        private static void LogRunAnalytic()
        {
            string platform = User.TargetManager.Platform;
            if ("Test" == platform)
                platform = User.TargetManager.TestPlatform_Actual;

            bool debug = IsDebug;
            IDE.LogRunAnalytic(platform, User.TargetManager.Runtime, debug);

            if (debug)
            {
                //a debug event for how this is hitting the analytics server
                string[] analyticsArgs = { "platform", platform, "runtime", User.TargetManager.Runtime, "device", User.TargetManager.Device, "projectName", SolbeTec.Core.Utils.MacroExpansion.Expand("${project_name}") };
                IDE.Analytics_Send("Debug", analyticsArgs);
            }

            if (debug)
                IDE.Analytics.ProfileUnion(new[] { "Module Debug", string.Format("[ \"{0}\" ]", platform) });
            else
                IDE.Analytics.ProfileUnion(new[] { "Module Run", string.Format("[ \"{0}\" ]", platform) });
        }

        /// <summary>
        /// Called with the lock held and before mBuildActive changes, so mBuildActive is still the
        /// old state. From Nothing or PrePackage, a real build type starts a build. From any other
        /// state, every new value finishes the current build, including Nothing and ForceStop.
        /// </summary>
        private static void UpdateBuildStatus(eBuildType _value)
        {
            // Example: Nothing to Run logs run analytics, snapshots the macros, draws DestRandom
            // and raises build_started; Run to Nothing takes the else branch below.
            if ((eBuildType.Nothing == mBuildActive) || (eBuildType.PrePackage == mBuildActive))
            {
                switch (_value)
                {
                    // These values start nothing: idle, stop requests and pre-packaging leave
                    // Macros and DestRandom as they are.
                    case eBuildType.Nothing:
                    case eBuildType.Stopping:

                    case eBuildType.PrePackage:
                    case eBuildType.ForceStop:
                        break;

                    default:
                        {
                            if(_value==eBuildType.Package)
                                PackageProgram.SendBuildEvent();

                            if (_value == eBuildType.Run)
                                LogRunAnalytic();

                            // Macros and DestRandom are set before build_started is raised, so its
                            // listeners already see the new snapshot and destination folder.
                            AssignMacros();
                            Common.DestRandom = mDestRandom.Next();
                            Command.execute("build_started", _value);
                        }
                        break;
                }

                // A stop request made while idle still snapshots the macros when a remote stop
                // action exists.
                if (eBuildType.Stopping == _value)
                {
                    if (StopProgram.StopRemoteAction != null)
                        AssignMacros();
                }
            }
            else
            {
                // Subst drives are removed before Macros is cleared; the drive letters are tracked
                // in MappedPaths, not in Macros.
                UnmapLongPaths();

                CleanMacros();
                Command.execute("build_finished");
                Command.execute("build_completed");
                // PackageType is reset so the next build starts with an empty package type.
                PackageType = "";
            }

            // Runs for every transition to Stopping. A process that is still running is
            // terminated, and clearing BuildProcess through its setter ends the IDE's
            // build-process state.
            if (eBuildType.Stopping == _value && BuildProcess != null)
            {
                if (!BuildProcess.HasExited)
                    BuildProcess.Terminate();
                BuildProcess = null;
            }
        }

        /// <summary>
        /// Assigns the current macros, to allow us to use them even as the project
        /// is being unloaded during a build.
        /// </summary>
        static void AssignMacros()
        {
            // Replaces the whole snapshot; MapPath later rewrites entries inside this dictionary.
            Macros = SolbeTec.Core.Utils.MacroExpansion.GetMacros();
        }


        /// <summary>
        /// Cleans up the macros stored in this class.
        /// </summary>
        static void CleanMacros()
        {
            // With Macros null, DestFolder, TempDirectory and RuntimeLocation fall back to live
            // expansion.
            Macros = null;
        }

        /// <summary>
        /// Scans Z:\ down to B:\ for an unused drive letter.
        /// </summary>
        static char GetFreeDriveLetter()
        {
            // Walks down from Z while a drive root with that letter exists. Reaching A returns
            // '\0', so B is the lowest letter that can be returned. Example: Z and Y in use gives
            // X. Any exception, such as one from DriveInfo.GetDrives, also gives '\0'.
            try
            {
                char driveLetter = 'Z';

                DriveInfo[] allDrives = DriveInfo.GetDrives();
                while (null != allDrives.FirstOrDefault(d => d.Name.StartsWith(driveLetter + ":\\")))
                {
                    driveLetter--;

                    if (driveLetter == 'A')
                        return '\0';
                }

                return driveLetter;
            }
            catch { }

            return '\0';
        }

        /// <summary>
        /// Maps a path to a free drive letter, replaces the path in Macros with the new drive's, and stores these mappings.
        /// If there's an error while creating the mapping, that mapping is left unchanged.
        /// This functionality uses the Windows 'subst' command.
        ///  e.g. C:\Documents\Temp\ -(subst)-> T:\ 
        ///  This fixes Windows issues with processing long directory paths.
        /// </summary>
        /// <param name="_macroName">The key to the dictionary storing the path</param>
        static char MapPath(String _macroName)
        {
            var mappedPath = string.Empty;

            // Macros must already hold _macroName, because the indexer below reads it, and
            // MappedPaths must already be a list. A '\0' letter means no free drive, and nothing
            // changes.
            char driveLetter = GetFreeDriveLetter();

            if('\0' != driveLetter)
            {
                // Example: letter T and a temp path give "/c subst T: "<path>""; the quotes keep a
                // path with spaces as one argument.
                var args = string.Format("/c subst {0}: \"{1}\"", driveLetter, Macros[_macroName]);
                // Only a result of zero counts as success. Only then are the Macros entry and
                // MappedPaths updated. On failure both are left untouched, and the long path stays
                // in use.
                if (0 == (new CmdProcess("cmd", args, eOutputStream.Information, true).Run(true)))
                {
                    
                    // The forward-slash form, e.g. "T:/", replaces the macro value, so later path
                    // combines use the short drive.
                    mappedPath = driveLetter + ":/";
                    Macros[_macroName] = mappedPath;
                    // Recorded so UnmapLongPaths can delete the drive when the build finishes.
                    MappedPaths.Add(mappedPath);

                    return driveLetter;
                }
            }

            return '\0';
        }

        static void UnmapPath(String _mappedPath)
        {
            // Uses the first character, the drive letter: "T:/" gives "/c subst T: /d". The exit
            // code is not checked.
            var args = string.Format("/c subst {0}: /d", _mappedPath[0]);
            new CmdProcess("cmd", args, eOutputStream.Information, true).Run(true);
        }

        static void UnmapLongPaths()
        {
            // Null means nothing was mapped for this build. The list is dropped after unmapping,
            // so a later finish does not repeat the deletions.
            if (MappedPaths != null)
            {
                foreach (var path in MappedPaths)
                    UnmapPath(path);
                MappedPaths = null;
            }
        }

        /// <summary>
        /// Returns the string map that WriteToBuildFile serializes for the build tool. Several
        /// values come from the Macros snapshot through DestFolder, TempDirectory and
        /// RuntimeLocation, so subst mapping must happen before the map is built, as it does here.
        /// The call also sets the GMAssetLogLoc environment variable for the running process.
        /// </summary>
        internal static Dictionary<string, string> CreateDefaultEnvironment(string runtime, string platform = null)
        {
            Environment.SetEnvironmentVariable("GMAssetLogLoc", AssetCompileCache);
            // CodeBase of the entry assembly, later turned into a local full path for
            // "applicationPath".
            Uri uri = new Uri(System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase);

            if (String.IsNullOrEmpty(platform))
                platform = User.TargetManager.Platform;

            if ("Test" == platform)
                platform = User.TargetManager.TestPlatform_Actual;

            GMProject resource = ProjectInfo.Current;
            // The parent list is reversed before it is joined with commas, so [a, b, c] becomes
            // "c,b,a".
            List<string> inheritance_chain = resource.GetConfigParents(ProjectInfo.Current.config);
            inheritance_chain.Reverse();
            string configParents = string.Join(",", inheritance_chain);

            // RequiresSubst comes from the use_subst preferences of the PS4, PS5, Switch, Switch2
            // and Xbox checks, so CheckPlatformSettings must run first. A fresh MappedPaths list
            // is created, then each of the three paths is mapped; a mapping that fails keeps its
            // long path.
            if (Common.RequiresSubst)
            {
                //Mapping drive letters via "subst"
                MappedPaths = new List<string>();
                MapPath(AssetCompilerMacroKey);
                MapPath(TempDirectoryMacroKey);
                MapPath(RuntimeLocationMacroKey);
            }

            // Flags start as "False"/"True" or blank strings for callers to overwrite per command.
            // For "targetMask", the platform, after Test is resolved, must be a key of
            // Targets.TargetMask.
            return new Dictionary<string, string>
            {
                { "targetFile", "" },
                { "assetCompiler", "" },
                { "debug", "False" },
                { "rerun", "False" },
                { "compile_output_file_name", "" },
                { "useShaders", "True" },
                { "steamOptions",   (ToLiteral(SolbeTec.Core.Utils.MacroExpansion.Expand(Preferences.SteamOptionsPath))) },
                { "config",     (ToLiteral(ProjectInfo.Current.config)) },
                { "configParents",     (ToLiteral(configParents)) },
                { "outputFolder",    (ToLiteral(Common.DestFolder(runtime))) },
                { "projectName",    (ToLiteral(Common.ProjectName)) },
                { "macros",    (ToLiteral(CurrentMacrosPath)) },
                { "projectDir",   (ToLiteral(MacroExpansion.Expand("${project_dir}"))) },
                { "preferences",    (ToLiteral(MacroExpansion.Expand(Common.PreferencesPath))) },
                { "projectPath",      (MacroExpansion.Expand("${project_full_filename}")) },
                { "tempFolder",      (ToLiteral(Common.TempDirectory)) },
                { "tempFolderUnmapped",     (ToLiteral(Common.TempDirectoryUnmapped)) },
                { "userDir",      (ToLiteral(Common.UserDirectory)) },
                { "runtimeLocation",      (ToLiteral(Common.RuntimeLocation)) },
                { "targetOptions",      (ToLiteral(Common.TargetOptions)) },
                { "targetMask",      (SolbeTec.Utils.Targets.TargetMask[platform].ToString()) },
             { "applicationPath",                (ToLiteral(new FileInfo( uri.LocalPath ).FullName )) },

           };
        }


        /// <summary>
        /// Adds machine-level ports, the prefab folder and the project tool path to _env. It writes
        /// the map as JSON to BuildFilename, then launches the tool at ${igor_path} on that file
        /// with _command. Folder creation, the write and the launch run in nested callbacks, and
        /// failures are only logged.
        /// </summary>
        internal static void WriteToBuildFile(Dictionary<string, string> _env, string _command, CmdProcess.OnCmdCompletion _onComplete, bool resetBuildState = true)
        {
            _env["helpPort"] = SolbeTec.Core.Utils.Preferences.PreferencesManager.GetSetting<int>("machine.General Settings.Help.WebServerPort").ToString();
            _env["debuggerPort"] = SolbeTec.Core.Utils.Preferences.PreferencesManager.GetSetting<int>("machine.General Settings.Debugging.DebuggerPort").ToString();
            _env["prefabs"] = ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;
            _env["projecttool"] = ProjectTool.Locator.FindTool();
            // The "sdlm" key is present only in serializer leniency mode and is absent otherwise.
            if (ProjectInfo.SerialiserDeveloperLeniencyMode)
                _env["sdlm"] = "true";

            string output = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(_env);

            FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(Common.BuildFilename),

            (_create_result, _create_userData) =>
            {
                FileSystem.WriteText(Common.BuildFilename, output,

                    (_result, _userData) =>
                    {
                        var show = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);

                        var maxParallelJobs = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<int>("machine.General Settings.Compiling.MaxParallelJobs", false);

                        // Unless the user is an internal developer, the tool's signature must
                        // verify against the expected publisher names. Otherwise an error is
                        // logged and no process starts, and BuildActive is left as it is.
                        if (!SolbeTec.IDE.CurrentUser.InternalDeveloper &&
                            !WinTrust.VerifySecurity(SolbeTec.Core.Utils.MacroExpansion.Expand("${igor_path}"), new string[] { "Contoso Publishing Inc.", "CONTOSO PUBLISHING INC" }))
                        {
                            SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, "Corrupt or damaged GameMaker build tools.");
                            return;
                        }

                        // Example: 8 jobs, no asset compiler option, quiet mode and command
                        // "Windows Run" give "-j=8  -options="<build.bff path>" -q -- Windows
                        // Run".
                        string igorArgs = String.Format("-j={2} {3} -options=\"{0}\" {1} -- " + _command, Common.BuildFilename,
                                show ? "-v" : "-q", maxParallelJobs, AssetCompilerOption());

                        // The -mqtt prefix is added only when the feature is enabled and at least
                        // one device has RunFlag set; device_index counts those devices.
                        if (IDE.IsFeatureEnabled("mqtt") && (IDE.MqttDevices.Count > 0))
                        {
                            StringBuilder active_devices_list = new StringBuilder();
                            int device_index = 0;

                            foreach (IDE.MqttClientDevice device in IDE.MqttDevices)
                            {
                                if (device.RunFlag == true)
                                {
                                    if (device_index > 0)
                                        active_devices_list.Append(";");

                                    ++device_index;
                                    active_devices_list.Append(device.ID);
                                }
                            }

                            if (device_index > 0)
                            {
                                igorArgs = String.Format("-mqtt={0} {1}", IDE.MqttConnectString, igorArgs);
                            }
                        }

                        // Assigning through the property tells the IDE that a build process has
                        // begun.
                        BuildProcess = new CmdProcess(
                            SolbeTec.Core.Utils.MacroExpansion.Expand("${igor_path}"),
                            igorArgs,
                            eOutputStream.Information | eOutputStream.Error, show);

                        // Registered before _onComplete. A non-zero exit while idle, or exit code
                        // -1 while stopping, switches to ForceStop and turns off the reset to
                        // Nothing. The captured resetBuildState then stays false for any later run
                        // of this handler.
                        BuildProcess.OnCompletion.DoEveryTime((int _exitcode) =>
                        {
                            if ((0 != _exitcode && BuildActive == eBuildType.Nothing) || ((-1) == _exitcode && BuildActive == eBuildType.Stopping))
                            {
                                resetBuildState = false;
                                BuildActive = eBuildType.ForceStop;
                            }

                            // Going back to Nothing passes through UpdateBuildStatus, which unmaps
                            // drives, clears Macros and raises build_finished.
                            if (resetBuildState)
                                BuildActive = eBuildType.Nothing;

                            // Clearing the property ends the IDE's build-process state.
                            BuildProcess = null;
                        });

                        BuildProcess.OnCompletion.DoEveryTime(_onComplete);
                        BuildProcess.RunAsync();
                    },

                    (_result, _message, _userData) =>
                    {
                        SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, $"Failed to write \"{Common.BuildFilename}\"");
                        SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, _message);
                    },
                    eFileMode.Create
                );
            },

            (_result, _message, _userData) =>
            {
                SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, $"Failed to create folder for \"{Common.BuildFilename}\"");
                SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, _message);
            });
        }

        /// <summary>
        /// Only case-insensitive mode on a non-Windows host adds "-ac=/cins"; on Windows, or with
        /// the preference off, the option is empty.
        /// </summary>
        static String AssetCompilerOption()
        {
            var insensitive = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("machine.General Settings.CaseInsensitiveMode", false);

            if (insensitive && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return "-ac=/cins";
            }

            return "";
        }

        internal static bool IsGMRTInstalled()
        {
            return false;
        }

        /// <summary>
        /// For the three Cronus runtimes, resolves the toolchain folder and the clean job for the
        /// target platform; any other runtime gets two empty strings. Inside a dev workspace the
        /// folder gains a per-target library subfolder, plus NATIVE when the target differs from
        /// the host. Example: target linux on a Windows host gives
        /// &lt;toolchain&gt;/libs_x86_64-linux-gnu/NATIVE.
        /// </summary>
        internal static void GetChronusToolchainDir(out string _toolchainDir, out string _buildJobs)
        {
            _toolchainDir = "";
            _buildJobs = "";

            if (User.TargetManager.Runtime == "Cronus" || User.TargetManager.Runtime == "CronusVM" || User.TargetManager.Runtime == "CronusNode")
            {
                // compiler target path
                _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);
                switch (User.TargetManager.Platform.ToLower())
                {
                    case "windows":
                        // Windows targets never add a NATIVE folder, whatever the host.
                        if (IsGMRTDevPath(_toolchainDir))
                            _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "libs_x86_64-pc-windows-msvc");
                        _buildJobs = "Clean-windows-x64";
                        break;
                    case "linux":
                        if (IsGMRTDevPath(_toolchainDir))
                        {
                            _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "libs_x86_64-linux-gnu");
                            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Linux)
                                _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "NATIVE");
                        }
                        _buildJobs = "Clean-linux-x64";
                        break;
                    case "mac":
                        if (IsGMRTDevPath(_toolchainDir))
                        {
                            _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "libs_arm64-apple-darwin");
                            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Mac)
                                _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "NATIVE");
                        }
                        _buildJobs = "Clean-macos-arm64";
                        break;
                    case "operagx":
                    case "wasm":
                        // Web targets always use the NATIVE subfolder inside a dev workspace.
                        if (IsGMRTDevPath(_toolchainDir))
                            _toolchainDir = SolbeTec.Core.Utils.FileAPIPath.Combine(_toolchainDir, "libs_wasm32-emscripten", "NATIVE");
                        _buildJobs = "Clean-wasm32-browser";
                        break;
                    // Unknown platforms clear both outputs and log, so callers see an empty
                    // toolchain folder.
                    default:
                        _buildJobs = "";
                        _toolchainDir = "";
                        SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Default, "GMRT: Error: No clean action exists for this target");
                        break;
                }
            }
        }

        /// <summary>
        /// True when path lies strictly inside the folder named by YYC_WORKSPACE; an unset or empty
        /// variable gives false.
        /// </summary>
        internal static bool IsGMRTDevPath(string path)
        {
            var devPath = System.Environment.GetEnvironmentVariable("YYC_WORKSPACE");
            if (string.IsNullOrEmpty(devPath))
                return false;

            SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Debug, "GMRT Dev workspace found: "+devPath);
            var DevAbsolute = System.IO.Path.GetFullPath(devPath);
            // Example: workspace C:\ws accepts C:\ws\libs but not C:\ws2\libs or C:\ws itself, and
            // the comparison ignores case.
            var TestAbsolute = System.IO.Path.GetFullPath(path);

            // Ensure directory match by checking if TestAbsolute starts with DevAbsolute + directory separator
            return TestAbsolute.StartsWith(DevAbsolute + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        }

        /// <summary>
        /// Creates &lt;project folder&gt;/Build and, in the creation callback, launches the
        /// executable named by _env["gmrt"] with the project file, output folder, build graph, job
        /// and cache settings. _env must contain "gmrt" and "cache-dir", while "generate-symbols"
        /// and "args" are optional. Unlike WriteToBuildFile, no JSON file is written and there is
        /// no ForceStop handling.
        /// </summary>
        internal static void WriteToCronusBuildFile(Dictionary<string, string> _env, bool _debugToolchain, string buildJobs, CmdProcess.OnCmdCompletion _onComplete, bool resetBuildState = true)
        {
            var outputDir = SolbeTec.Core.Utils.FileAPIPath.Combine(FileAPIPath.GetDirectoryName(SolbeTec.Core.Utils.MacroExpansion.Expand("${project_full_filename}")), "Build");

            FileSystem.CreateDirectory(outputDir,
            (_create_result, _create_userData) =>
            {
                var gmrt = _env["gmrt"];
                var show = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false) ||
                           SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowVerboseCommands", false);
                // -vv when the compiler verbose preference is on, otherwise -v when either show
                // preference is on, otherwise empty.
                var verbose = Preferences.cronus_platform_preferences.cronus_compiler_verbose.ToString() == "True" ? "-vv" : show ? "-v" : "";

                var cacheDir = _env["cache-dir"];

                var buildGraphPath = "";
                var buildGraph = Preferences.cronus_platform_preferences.cronus_buildgraph_path;

                // Default graph: <gmrt folder>/targets/buildgraph-<host>-<dev|prod>.xml. Example:
                // a Windows host outside a dev workspace gives buildgraph-win64-prod.xml. The host
                // OS, not the target platform, picks the file.
                if (string.IsNullOrEmpty(buildGraph))
                {
                    // No custom build graph, use the default one for the current platform
                    string type = IsGMRTDevPath(gmrt) ? "dev" : "prod";
                    string target;
                    switch (Platform.OSType)
                    {
                        case global::Core.CoreOS.OSType.Windows:
                            target = "win64";
                            break;
                        case global::Core.CoreOS.OSType.Linux:
                            target = "linux64";
                            break;
                        case global::Core.CoreOS.OSType.Mac:
                            target = "macarm64";
                            break;
                        default:
                            SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Default, "GMRT: Error: No default build graph exists for current platform and no custom build graph was provided");
                            // Logs and returns from the callback without starting a process.
                            return;
                    }
                    buildGraphPath = SolbeTec.Core.Utils.FileAPIPath.Combine(System.IO.Path.GetDirectoryName(gmrt), "targets", $"buildgraph-{target}-{type}.xml");
                }
                else
                {
                    buildGraphPath = buildGraph;
                }

                // -j is passed only for a positive job count; a value of 0 or less omits it.
                var jobs = Preferences.cronus_platform_preferences.cronus_max_jobs > 0 ? $"-j={Preferences.cronus_platform_preferences.cronus_max_jobs}" : "";

                var generateIndieSymbols = _env.ContainsKey("generate-symbols") ? _env["generate-symbols"] == "True" : false;
                var args = _env.ContainsKey("args") ? _env["args"] : "";

                var prefabDir = SolbeTec.Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine("${CommonApplicationData}", "${program_dir_name}", "Prefabs"));
                var idetemp = SolbeTec.Core.Utils.Preferences.PreferencesManager.GetSetting<string>("machine.General Settings.Paths.IDE.TempFolder");
                // Blank entries, such as an empty jobs, verbose or args value, are filtered out
                // below before the list is joined with single spaces.
                var list = new[] { "\"" + SolbeTec.Core.Utils.MacroExpansion.Expand("${project_full_filename}") + "\"", $"-o \"{outputDir}\"" , $"-bg=\"{buildGraphPath}\"", $"-bj=\"{buildJobs}\"", jobs, verbose
                                    , $"--build-type={(_debugToolchain ? "Debug" : "Release")}", $"--script-build-type={(generateIndieSymbols ? "Debug" : "Release")}"
                                    , $"--cache-dir=\"{cacheDir}\"", $"--prefab-dir=\"{prefabDir}\""
                                    , $"--projecttool=\"{ProjectTool.Locator.FindTool()}\""
                                    , $"--user-config=\"{ProjectInfo.Current.config}\""
                                    , $"--ide-temp-dir=\"{idetemp}\""
                                    ,  $"--ide-user-dir=\"{UserDirectory}\""
                                    , args };

                BuildProcess = new CmdProcess(gmrt

                    , string.Join(' ', list.Where(arg => !string.IsNullOrWhiteSpace(arg)))
                    , eOutputStream.Information | eOutputStream.Error, show);

                // Resets to Nothing whenever resetBuildState is true, whatever the exit code.
                BuildProcess.OnCompletion.DoEveryTime((int _exitcode) =>
                {
                    if (resetBuildState)
                        BuildActive = eBuildType.Nothing;

                    BuildProcess = null;
                });

                BuildProcess.OnCompletion.DoEveryTime(_onComplete);
                BuildProcess.RunAsync();
            },

            (_result, _message, _userData) =>
            {
                SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, $"Failed to create folder for \"{Common.BuildFilename}\"");
                SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Error, _message);
            });
        }



        /// <summary>
        /// Escapes a string so that it can be used as a literal in additional args
        /// </summary>
        /// <param name="input"></param>
        internal static string ToLiteral(String input)
        {
            return input;
        }

       
        /// <summary>
        /// Gets the main options for the current project
        /// </summary>
        /// <returns>The main options of the current project</returns>
        internal static GMMainOptions GetMainOptions()
        {
            return ProjectInfo.Current.GetMainOptions();
        }

        /// <summary>
        /// The warning currently shown by ShowWarningDialog, or null.
        /// </summary>
        static MessageDialog ms_warningDialog = null;

        /// <summary>
        /// Defers the dialog until after the next layout pass, closing any warning still open so
        /// only one shows. The destroy handler clears the field only if it still refers to that
        /// dialog, so an old dialog closing after its replacement does not clear the newer one.
        /// </summary>
        internal static void ShowWarningDialog(string _title, string _message, string[] _locArgs = null)
        {
            WindowManager.OnPostLayout.DoOnce(
                () =>
                {
                    if (ms_warningDialog != null && !ms_warningDialog.Destroyed)
                        ms_warningDialog.Close(eWindowCloseReason.Code);

                    ms_warningDialog =
                        MessageDialog.ShowWarning(_title, _message, _locArgs, true);

                    if (ms_warningDialog != null)
                        ms_warningDialog.OnDestroyed.DoEveryTime(
                            _g =>
                            {
                                if (_g == ms_warningDialog)
                                    ms_warningDialog = null;
                            });
                });
        }

        /// <summary>
        /// Pre-build checks, in order: a loaded project, at least one room, no shader of type None,
        /// no qualifying extension function with mixed argument types, and a runtime no older than
        /// IDE.MinimumRuntimeVersion. Each failure shows one warning and returns false. Passing
        /// also starts prefab referencing and optional temp cleanup, and neither changes the
        /// result.
        /// </summary>
        internal static bool CheckProject()
        {
            if (ProjectInfo.Current == null)
            {
                StudioConsole.WriteLine("Project Error : No project is loaded.");
                ShowWarningDialog("Project_Error", "Project_Error_No_Project_Loaded");
                return false;
            }

            // we always need at least one room
            if (!ProjectInfo.Current.GetResourcesByType<GMRoom>().Any())
            {
                StudioConsole.WriteLine("Project Error : No rooms found - you need at least one room to run.");
                ShowWarningDialog("Project_Error", "Project_Error_No_Rooms");
                return false;
            }

            // we always need valid shaders
            var shaders = ProjectInfo.Current.GetResourcesByType<GMShader>();
            // Names of every invalid shader are collected, so one dialog lists them all, one per
            // line.
            List<string> listShaderNames = new List<string>();
            foreach (GMShader shader in shaders)
            {
                if ((shader as GMShader).type == eShaderType.None)
                {
                    StudioConsole.WriteLine("Project Error : The shader '" + shader.name + "' has an invalid type.");
                    listShaderNames.Add(shader.name);
                }
            }

            if (listShaderNames.Count() != 0)
            {
                ShowWarningDialog("Project_Error", "Project_Error_Invalid_Shaders", new string[] { String.Join("\n", listShaderNames.ToArray()) });
                return false;
            }

            // check extensions for more than 4 arguments with different types across them
            var extensions = ProjectInfo.Current.GetResourcesByType<GMExtension>();
            // The same list is reused to collect function names for the extension warning.
            listShaderNames.Clear();

            foreach (GMExtension ext in extensions)
            {
                foreach (GMExtensionFile file in (ext as GMExtension).files)
                {
                    foreach (GMExtensionFunction fn in file.functions)
                    {
                        // check functions with "arguments" 
                        if ((1 == fn.kind) || (file.ProxyFiles.Count > 0))
                        {
                            ResourceList<int> args = fn.args;
                            // Needs five or more arguments, and the first type that differs from
                            // the first argument flags the function once. Example: [1,1,1,1,2] and
                            // [2,2,2,2,1] are flagged, while four mixed arguments are not checked.
                            if (4 < args.Count)
                            {
                                int firstArgType = args[0];
                                for (int i = 1; i < args.Count; i++) // check if argument types are different
                                {
                                    if (args[i] != firstArgType)
                                    {
                                        string strMessage = string.Format("Error : Extension Function Invalid : Extension \"{0}\" has File \"{1}\" with Function \"{2}\" having more than 4 arguments which are not all the same type. This will cause a runtime error if called.", ext.name, file.filename, fn.name);
                                        StudioConsole.WriteLine(eOutputStream.Error, strMessage);
                                        listShaderNames.Add(fn.name);
                                        break; // only add error on function once
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (listShaderNames.Count() != 0)
            {
                ShowWarningDialog("Extension_Error", "ExtensionFunction_4DiffArgs", new string[] { String.Join("\n", listShaderNames.ToArray()) });
                return false;
            }

            // check the IDE has the required minimal version
            if(RuntimeEntry.Active==null || (RuntimeEntry.Active.Version < IDE.MinimumRuntimeVersion))
            {
                ShowWarningDialog("Runtime_Error", "RuntimeTooOld");
                return false;
            }

            // Prefab referencing runs through a command with a callback, so its install message
            // may appear later; the outcome does not affect what CheckProject returns.
            var prefabsUsed = (List<string>)Command.execute("GetIDEPrefabsUsed", false);
            if(prefabsUsed?.Any()==true)
            {
                Command.execute("ensure_prefab_referenced",
                    prefabsUsed,
                    new Action<bool, bool>((_wasInstalled, _wasReferenced) =>
                    {
                        if(_wasInstalled)
                            MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", prefabsUsed.ToArray());
                    }));
            }

            //Attemps to delete directories in temp for non-running builds, if the option is enabled.
            if(SolbeTec.Core.Utils.Preferences.PreferencesManager.GetSetting<bool>("machine.General Settings.Paths.IDE.AutoDeleteTempFolderOnBuild"))
            {
                // The temp directories are deleted and then one is created again, so the build
                // still has a temp directory to write to.
                User.UserPrefs.GeneralSettings.DeleteTempDirectories(true);
                User.UserPrefs.GeneralSettings.CreateTempDirectory();
            }

            return true;
        }

        /// <summary>
        /// Checks whether the current project has specific settings for a platform
        /// and prompts the user to go and fix it if it doesn't have them
        /// </summary>
        /// <param name="runtime"></param>
        /// <param name="_override">If set, will check against this platform, instead of using TargetManager.PlatformAndSubtype - useful for e.g. where you want to check the platform name for a game run with a control mod</param>
        /// <returns>True if all is okay, false if something needs changing</returns> 
        internal static bool CheckPlatformSettings(string runtime, bool package, string _override = "")
        {
            // The dispatch key is lowercased. _override replaces it as given, so it must already
            // be lowercase to match a branch. "test" resolves to the actual test platform.
            string platform = User.TargetManager.Platform.ToLower();
            if (!String.IsNullOrEmpty(_override))
                platform = _override;

            if ("Test".ToLower() == platform)
                platform = User.TargetManager.TestPlatform_Actual.ToLower();

            //Check GMRT path validation
            string toolchainDir;
            string buildJobs;
            GetChronusToolchainDir(out toolchainDir, out buildJobs);
            // For Cronus runtimes with a resolved toolchain, the executable must exist at
            // <toolchain>/<Debug|Release>/bin/gmrt, with a d suffix for Debug and .exe on Windows.
            // Example: Debug on Windows gives .../Debug/bin/gmrtd.exe. Inside a dev workspace the
            // message names the build type and path; otherwise it reports the runtime as not
            // installed.
            if (User.TargetManager.Runtime.StartsWith("Cronus") && !String.IsNullOrEmpty(toolchainDir))
            {
                bool debug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";
                string igorChronus = SolbeTec.Core.Utils.FileAPIPath.Combine(SolbeTec.Core.Utils.FileAPIPath.Combine(toolchainDir, debug ? "Debug" : "Release", "bin"), "gmrt"+ (debug ? "d" : "") + (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
                if(!FileIO.CheckFileExists(igorChronus))
                {
                    if (IsGMRTDevPath(toolchainDir))
                        ShowWarningDialog("Runtime_Error", "GMRTExeFileMissing", new string[] { debug? "Debug" : "Release", igorChronus });
                    else
                        ShowWarningDialog("Runtime_Error", "GMRTNotInstalled");

                    return false;
                }
            }


            // Each known platform has its own check, and several of them also set RequiresSubst.
            // An unmatched name returns false.
            if ("android" == platform)
                return CheckAndroidPlatformSettings();
            else if ("html5" == platform)
                return CheckHTML5PlatformSettings();
            else if ("ios" == platform)
                return CheckiOSPlatformSettings();
            else if ("linux" == platform)
                return CheckLinuxPlatformSettings();
            else if ("mac" == platform)
                return CheckMacPlatformSettings();
            else if ("ps4" == platform)
                return CheckPS4PlatformSettings(runtime);
            else if ("ps5" == platform)
                return CheckPS5PlatformSettings(runtime);
            else if ("wasm" == platform)
                return CheckWASMPlatformSettings(runtime);
            else if ("operagx" == platform)
                return CheckOperaGXPlatformSettings(runtime);
            else if ("reddit" == platform)
                return CheckRedditPlatformSettings(runtime);
            else if ("tvos" == platform)
                return CheckTVOSPlatformSettings();
            else if ("windows" == platform)
                return CheckWindowsPlatformSettings(runtime, package);
            else if ("xboxseriesxs" == platform)
                return CheckXboxSeriesXSPlatformSettings(runtime);
            else if ("switch" == platform)
                return CheckSwitchPlatformSettings(runtime, package);
            else if ("switch2" == platform)
                return CheckSwitch2PlatformSettings(runtime, package);

            //What platform did we pass at?
            return false;
        }

        /// <summary>
        /// Blocks the build when the licence option is off and any sprite is of type
        /// eGMSpriteType.Spine. Accepting the licence dialog executes _runCommand with _params
        /// again, so callers just stop on false. Missing main options, or an accepted licence,
        /// return true.
        /// </summary>
        internal static bool CheckSpineLicence(string _runCommand, object[] _params)
        {
            GMMainOptions mainOptions = GetMainOptions();
            if ((null != mainOptions) && !mainOptions.option_spine_licence)
            {
                // check project for resources created by Spine
                if (ProjectInfo.Current.GetResourcesByType<GMSprite>().Any(_spr => (_spr as GMSprite).type == eGMSpriteType.Spine))
                {
                    Command.execute("show_compile_errors");
                    String strErrorMessage = Language.GetString("Spine_NeedLicenceAcceptance");

                    StudioConsole.WriteLine(eOutputStream.Error, "Error : {0}", strErrorMessage);
                    SpineLicenceGadget.ShowSpineLicenseDialog(() =>
                    {
                        Command.execute(_runCommand, _params);
                    });
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Serializes the Macros snapshot to macros.json, taking a snapshot first if none exists.
        /// After subst mapping, the file holds the drive-letter paths.
        /// </summary>
        internal static void WriteMacros()
        {
            if (Macros == null)
                AssignMacros();

            string output = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(Macros);

            FileIO.CreateFolder(SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(CurrentMacrosPath));
            File.WriteAllLines(CurrentMacrosPath, new List<string> { output });
        }

        /// <summary>
        /// Uses the selected device's entry. Otherwise it takes the first saved entry, except on
        /// HTML5, switch and switch2, which fall back to an empty map. It then adds the runtime and
        /// writes targetoptions.json. Here the manager's data is keyed directly by device name,
        /// unlike the User/Auto layout read for Android.
        /// </summary>
        public static void WriteTargetOptions(string runtime, string platform = null)
        {
            if (String.IsNullOrEmpty(platform))
                platform = User.TargetManager.Platform;
            if ("Test" == platform)
                platform = User.TargetManager.TestPlatform_Actual;

            var manager = User.DeviceManager.GetPlatformDeviceManager(platform);
            var platformTargetInfo = manager.Save();

            var toWrite = new Dictionary<string, object>();
            if (platformTargetInfo.ContainsKey(User.TargetManager.Device))
            {
                toWrite = (Dictionary<string, object>)platformTargetInfo[User.TargetManager.Device];
            }
            else if (platformTargetInfo.Count > 0 && platform != "HTML5" && platform != "switch" && platform != "switch2")
            {
                // First() takes whichever entry the dictionary enumerates first.
                toWrite = (Dictionary<string, object>)platformTargetInfo.First().Value;
            }

            toWrite["runtime"] = runtime;

            string cfg = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(toWrite);

            FileIO.CreateFolder(SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(TargetOptions));
            File.WriteAllLines(TargetOptions, new List<string> { cfg });
        }

        /// <summary>
        /// Checks each font's texture file one at a time, waiting on each check, and marks fonts
        /// whose texture is missing for bitmap regeneration.
        /// </summary>
        public static void EnsureFontsGenerated()
        {
            foreach (var fontRes in ProjectInfo.Current.GetResourcesByType<GMFont>())
            {
                GMFont font = fontRes as GMFont;

                // if have full path, check it exists
                FileSystem.FileExists(font.GetFullFontTexturePath(), 
                    (_status, _userdata) =>
                    {
                        if ((FileError)_status != FileError.OK)
                            font.regenerateBitmap = true;
                    },
                    null).wait();
            }
        }

        /// <summary>
        /// Registers every platform's preferences before the sync managers initialize. It then
        /// applies visibility once through UpdatePreferences and applies it again after each
        /// license change.
        /// </summary>
        public static void PluginInitialised()
        {
            Preferences.InitAndroidPreferences();
            Preferences.InitHTML5Preferences();
            Preferences.InitiOSPreferences();
            Preferences.InitLinuxPreferences();
            Preferences.InitMacPreferences();
            Preferences.InitPS4Preferences();
            Preferences.InitPS5Preferences();
            Preferences.InittvOSPreferences();
            Preferences.InitWindowsPreferences();
            Preferences.InitXboxSeriesXSPreferences();
            Preferences.InitSwitchPreferences();
            Preferences.InitSwitch2Preferences();
            Preferences.InitOperaGXPreferences();
            Preferences.InitRedditPreferences();
            Preferences.InitCronusPreferences();
            Preferences.InitMiscPreferences();
            Preferences.InitSteamPreferences();

            OperaGxGameGroupsInformationManager.Instance.Initialize();
            OperaGxModGroupsInformationManager.Instance.Initialize();
            OperaGxGamesInformationManager.Instance.Initialize();
            OperaGxModsInformationManager.Instance.Initialize();

            UpdatePreferences();
            
            IDE.OnLicenseChanged.DoEveryTime( 
                 PrefsChanged
                 );
        }

        private static void PrefsChanged(  )
        {
            //Cheat - simply update all the prefs - we can't get the target platform manager, because the event gets called before we have  a chance to change the target, so we would be setting up the old information
            UpdatePreferences();
        }

        /// <summary>
        /// Within one UpdateBegin/UpdateEnd batch, sets the visibility of each platform preference
        /// from the user's allowed platforms and marks every key as changed. The platform is the
        /// third key segment: "machine.Platform Settings.Android.Paths" gives "Android". Keys with
        /// fewer than three segments are skipped.
        /// </summary>
        private static void UpdatePreferences()
        {
            PreferencesManager.UpdateBegin();

            var foundPrefs = PreferencesManager.Find("machine.Platform Settings.*", PrefSearchOptions.IncludeGroups);
            foreach (var pref in foundPrefs)
            {
                //Get the name of platform
                var prefValues = pref.Key.Split('.');
                if (prefValues.Length < 3)
                    continue;
                string platform = prefValues?[2];

                //Visibile might be null for some prefs - if it is, surpress the error and move on to the next
                if (pref.Value.Attributes?.Visibile != null)
                    pref.Value.Attributes.Visibile = CheckUserCanUsePlatform(platform);

                // Every found key is marked as changed, including those without a visibility
                // attribute.
                PreferencesManager.m_ChangedList.Add(pref.Key);
            }
            PreferencesManager.UpdateEnd();
        }


        /// <summary>
        /// converts from platform names to module names
        /// e.g. Xbox Series XS -> xboxseriesxs
        ///      macOS -> mac
        /// </summary>
        /// <param name="_platform">the name of the platform you want to get a module name from</param>
        /// <returns>a module name as a string</returns>
        private static string ConvertPlatformNameToModuleName(string _platform)
        {
            // Lowercases by default, while the switch tests the original casing. So "macOS" gives
            // "Mac", "Xbox Series XS" gives "xboxseriesxs" and "Windows" gives "windows".
            var module = _platform.ToLower();
            switch(_platform)
            {
                case "macOS":
                    module = "Mac";
                    break;
                case "Xbox Series XS":
                    module = "xboxseriesxs";
                    break;
            }
            return module;
        }



        /// <summary>
        /// Checks whether the plugin technology is installed, for preferences
        /// </summary>
        /// <param name="_platform"></param>
        private static bool CheckUserCanUsePlatform(string _platform)
        {
            //Linux, Mac and Windows are not platforms with profiles and extra plugins - they are always available
            bool canUse = User.TargetManager.UserAllowedPlatforms.Contains(_platform);

            // Tries the name as given, then the module name. If both miss, "windows" and "linux"
            // become usable when the IDE runs on that OS.
            if (!canUse)
            {
                //Conversion is needed, because we check _platform against a capability from a special license,
                //but platforms themselves use proper display names
                var module = ConvertPlatformNameToModuleName(_platform);
                canUse = User.TargetManager.UserAllowedPlatforms.Contains(module);
                if (!canUse)
                {
                    switch (module)
                    {
                        case "windows":
                            canUse = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
                            break;
                        case "linux":
                            canUse = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
                            break;
                        case "macos":
                            canUse = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
                            break;

                    }
                }
            }
            return canUse;
        }
        /// <summary>
        /// Tests a connection via igor
        /// </summary>
        /// <param name="_host">Network\IP address</param>
        /// <param name="_user">Username</param>
        /// <param name="_pass">Password</param>
        /// <param name="_command">Path to the tool to run, igor if null</param>
        /// <param name="_args">Arguments for the tool, a connection test if null</param>
        /// <returns>Returns true if ready to go</returns>
        public static bool TestConnection(String _host, String _user, String _pass, String _command = null, String _args = null)
        {
            // Host characters and a non-blank user are validated before any process runs. The
            // default command and arguments run the tool's Test action, and success means the
            // captured output contains "hello world".
            bool validHostName = ValidateHostName(_host);
            if (!validHostName)
            {
                StudioConsole.Write(eOutputStream.Information, "Connection misconfigured - hostname is not valid" + Environment.NewLine);
                return false;
            }

            if (String.IsNullOrWhiteSpace(_user))
            {
                StudioConsole.Write(eOutputStream.Information, "Connection misconfigured - username is empty" + Environment.NewLine);
                return false;
            }

            if (_command == null)
                _command = SolbeTec.Core.Utils.MacroExpansion.Expand("${igor_path}");

            if (_args == null)
            {
                // Embedded double quotes in the password and user are escaped as \" so they stay
                // inside their quoted arguments; the host needs no escaping after validation.
                _args = String.Format("-password=\"{0}\" -username=\"{1}\" -hostname=\"{2}\" -- Test Test", _pass.Replace("\"", "\\\""), EscapeQuotes(_user), _host);
            }
            var builder = new System.Text.StringBuilder();

            var testProcessResult = false;

            // Run() is used rather than RunAsync, and builder is read right after it returns.
            new CmdProcess(_command, _args, eOutputStream.Error, true, null, builder).Run();
            if(builder.ToString().Contains("hello world"))
            {
                StudioConsole.Write(eOutputStream.Information, "Connection successful!" + Environment.NewLine);
                testProcessResult = true;
            }

            if (!testProcessResult)
            {
                StudioConsole.Write(eOutputStream.Information, "Connection to host " + _host + " failed!" + Environment.NewLine);
            }

            return testProcessResult;
        }

        /// <summary>
        /// Allowed host characters: ASCII letters, digits, dot and dash.
        /// </summary>
        static String s_validHostChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-";



        /// <summary>
        /// Rejects blank input and any character outside s_validHostChars: "host-1.lan" passes,
        /// while "host_1" and "host 1" fail.
        /// </summary>
        private static bool ValidateHostName(String _text)
        {
            if (String.IsNullOrWhiteSpace(_text))
                return false;

            for (int i = 0; i < _text.Length; ++i)
            {
                if (!s_validHostChars.Contains(_text[i]))
                    return false;
            }

            return true;
        }

        private static string EscapeQuotes(string _value)
        {
            // A null input passes through as null.
            return _value?.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Copies a file to a remote device
        /// </summary>
        /// <param name="_host">Network\IP address</param>
        /// <param name="_user">Username</param>
        /// <param name="_pass">Password</param>
        /// <param name="_source">Source file filename</param>
        /// <param name="_dest">Destination file filename</param>
        public static void SendFileToDevice(String _host, String _user, String _pass, String _working, String _source, String _dest)
        {
            // Copies with the pscp tool under the runtime's bin folder in batch, quiet mode, with
            // "user@host:dest" as the target. Every part is quote-escaped, and the compile-window
            // preference is passed as the show flag.
            var show = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);

            new CmdProcess(
                SolbeTec.Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine("${runtimeLocation}", "bin", "putty", "pscp")),
                @"-batch -q -pw """ + EscapeQuotes(_pass) + @""" """ + EscapeQuotes(_source) + @""" """ + EscapeQuotes(_user) + "@" + EscapeQuotes(_host) + ":" + EscapeQuotes(_dest) + @"""", eOutputStream.Information, show).Run();
        }

        public static bool CheckHTML5PlatformSettings()
        {
            return true;
        }


        /// <summary>
        /// Copies the selected device's saved entry, so additions do not alter the manager's map.
        /// When the entry names a "hostmac", the host Mac's details are merged in. Then the runtime
        /// is added and targetoptions.json is written.
        /// </summary>
        public static void WriteiOSTargetOptions(string runtime)
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("ios");
            var platformTargetInfo = manager.Save();

            var toWrite = platformTargetInfo.ContainsKey(User.TargetManager.Device) ? new Dictionary<string, object>((Dictionary<string, object>)platformTargetInfo[User.TargetManager.Device]) : new Dictionary<string, object>();

            if (toWrite.ContainsKey("hostmac"))
            {
                var macManager = User.DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
                var macData = macManager.GetMacDetails((string)toWrite["hostmac"]);
                // On a Mac host a missing detail map becomes empty, so a local host adds nothing.
                if (macData == null && global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac)
                    macData = new Dictionary<string, object>();

                foreach (var kvPair in macData)
                {
                    // "displayname" is skipped so the device keeps its own name. Other keys go in
                    // through Add, which throws if the device entry already has the same key.
                    if (kvPair.Key == "displayname")
                        continue;

                    toWrite.Add(kvPair.Key, kvPair.Value);
                }
            }

            toWrite["runtime"] = runtime;

            string cfg = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(toWrite);

            FileIO.CreateFolder(SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(TargetOptions));
            File.WriteAllLines(TargetOptions, new List<string> { cfg });
        }


        /// <summary>
        /// Single-type wrapper over DetectDevices that uses the DetectSimulators command and the
        /// "simulators" key, which also names the output file.
        /// </summary>
        public static List<Dictionary<string, object>> DetectSimulators(string _hostmac, string _type, string _targetDeviceType = "ios")
        {
            List<string> types = new List<string>();
            types.Add(_type);
            return DetectDevices(_hostmac, types, "DetectSimulators", "simulators", _targetDeviceType);
        }

        /// <summary>
        /// Runs the tool to write &lt;temp&gt;/&lt;key&gt;.json for the given host. It returns the
        /// entries whose productType starts with one of _types, each tagged with hostmac and a
        /// display name unique in this result. A non-zero exit, unreadable JSON or a missing key
        /// returns an empty list. Unpaired devices are reported in a dialog instead of being
        /// returned.
        /// </summary>
        public static List<Dictionary<string, object>> DetectDevices(string _hostmac, List<string> _types, string command = "DetectDevices", string key = "devices", string _targetDeviceType = "ios")
        {
            var result = new List<Dictionary<string, object>>();

            var json = Core.Utils.MacroExpansion.Expand(SolbeTec.Core.Utils.FileAPIPath.Combine("${temp_directory}", key + ".json"));

            // The format places _targetDeviceType before the command after "--", e.g. "-- ios
            // DetectDevices".
            if (new CmdProcess(
                SolbeTec.Core.Utils.MacroExpansion.Expand("${igor_path}"),
                string.Format("-of=\"{0}\" -d=\"{1}\" -uf=\"{2}\" -rp=\"{3}\" -- {5} {4}", json, _hostmac, SolbeTec.Core.Utils.MacroExpansion.Expand("${user_directory}"), SolbeTec.Core.Utils.MacroExpansion.Expand("${runtimeLocation}"), command, _targetDeviceType),
                eOutputStream.Information | eOutputStream.Error, true).Run() != 0)
                return result;

            Dictionary<string, object> json_devices = null;
            FileSystem.ReadJSON(json,

                (_a, _b) =>
                {
                    if (_a is Dictionary<string, object>)
                        json_devices = _a as Dictionary<string, object>;

                },

                (_a, _c, _b) =>
                {

                }).wait();

            if (json_devices == null)
                return result;

            if (!json_devices.ContainsKey(key))
                return result;

            List<string> controllers = new List<string>();
            var devicesNeedingPairing = new List<string>();
            foreach (var _device in json_devices[key] as System.Collections.ArrayList)
            {
                var device = _device as Dictionary<string, object>;

                var productType = device["productType"] as string;

                // Entries with this prefix are collected once per device name and are not matched
                // against _types.
                if (productType.StartsWith("!AMDeviceIsPaired"))
                {
                    string name = (string)device["device"];
                    if (!devicesNeedingPairing.Contains(name))
                        devicesNeedingPairing.Add(name);
                    continue;
                }

                foreach (var type in _types)
                {
                    if (productType.StartsWith(type))
                    {
                        // Names are made unique within one call: two devices named "Phone" on host
                        // "hostA" become "Phone [hostA]" and "Phone [hostA (2)]", and a third
                        // becomes "Phone [hostA (3)]".
                        string name = device["displayname"]?.ToString() + " [" + _hostmac + "]";
                        int namesIndex = 2;
                        while (controllers.Contains(name))
                        {
                            //Append brackets with an increasing number to the end of the name
                            name = device["displayname"]?.ToString() + " [" + _hostmac + " (" + (namesIndex++) + ")]";
                        }
                        controllers.Add(name);
                        device["displayname"] = name;

                        device["hostmac"] = _hostmac;
                        result.Add(device);
                        // break stops at the first matching type, so each device is added at most
                        // once.
                        break;
                    }
                }
            }

            if (devicesNeedingPairing.Count > 0)
            {
                ShowUnpairedDevicesDialog(devicesNeedingPairing);
            }

            return result;
        }

        /// <summary>
        /// Runs on the next window-manager process tick. If ShowDialog returns null, each device is
        /// written to the console instead. Otherwise the devices are listed, and the message takes
        /// the project directory as its argument.
        /// </summary>
        private static void ShowUnpairedDevicesDialog(List<string> _devices)
        {
            WindowManager.OnProcess.DoOnce(_dt =>
            {
                var dialog = ConfirmDialog.ShowDialog("UnpairedDevicesDetected", null);
                if (dialog == null)
                {
                    //Dialog is disabled. Dump output to the output window to avoid missing it.
                    foreach (var device in _devices)
                        StudioConsole.WriteLine(string.Format(Language.GetString("Error_AppleDeviceNotPaired"), device));
                    return;
                }

                dialog.StyleName = "unpaireddevices_dialog";

                var listbox = dialog.FindGadget<ListBox>("unpaired_devices");
                listbox.RemoveAllListItems();
                foreach (var device in _devices)
                {
                    var label = new SolbeTec.GUI.Gadgets.Label(device);
                    listbox.AddListItem(label);
                }
               
                dialog.SetLocalisedText("Dialog_Warning", "Error_AppleDevicesNotPaired");
                dialog.SetLocalisationArguments(new string[] { SolbeTec.Core.Utils.MacroExpansion.Expand("${project_dir}") });
                dialog.Button_Yes.LocalisedLabel = "Button_OK";
            });
        }

        /// <summary>
        /// Runs the launch on a background task and returns at once; neither the result nor the
        /// exit code is observed.
        /// </summary>
        public static void LaunchSimulator(string _device_name, string _deviceTypeName = "ios")
        {
            Task t = new Task(() =>
            {
                new CmdProcess(SolbeTec.Core.Utils.MacroExpansion.Expand("${igor_path}"),
                    string.Format("-d=\"{0}\" -uf=\"{1}\" -rp=\"{2}\" -- {3} LaunchSimulator", _device_name, SolbeTec.Core.Utils.MacroExpansion.Expand("${user_directory}"), SolbeTec.Core.Utils.MacroExpansion.Expand("${runtimeLocation}"), _deviceTypeName),
                    eOutputStream.Information | eOutputStream.Error, true).Run();
            });

            t.Start();
        }

        /// <summary>
        /// Requires at least one saved iOS device and a remote install path. In the second message,
        /// the {0} placeholder receives "open_prefs_tree", so that command precedes the preference
        /// path.
        /// </summary>
        public static bool CheckiOSPlatformSettings()
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("ios");
            var platformTargetInfo = manager.Save();

            if (platformTargetInfo.Count == 0)
            {
                var message = CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_iOSDevice";
                StudioConsole.WriteLine(eOutputStream.Error, message);
                return false;
            }

            if (String.IsNullOrEmpty(Preferences.ios_preferences.remote_install_path))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.iOS.remote_install_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_iOSInstallPath", "open_prefs_tree");
                return false;
            }


            return true;
        }

        /// <summary>
        /// On a non-Linux host, at least one saved or default device is required. The icon must
        /// load as a PNG, so a blank path or another format fails.
        /// </summary>
        public static bool CheckLinuxPlatformSettings()
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("Linux");
            var platformTargetInfo = manager.Save();
            var defaultDevices = manager.DefaultDevices;

            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Linux && platformTargetInfo.Count == 0 && defaultDevices.Count == 0)
            {
                StudioConsole.WriteLine(Language.GetString("ConfigurationProblem_LinuxDevice"));
                return false;
            }

            GetMainOptions();
            GMLinuxOptions linuxOptions = GetPlatformOptions<GMLinuxOptions>();

            //Checks the icon has a filename attached to it
            String strIconFilename = !String.IsNullOrEmpty(linuxOptions.option_linux_icon) ? linuxOptions.option_linux_icon : null;
            ImageFile gameIcon = strIconFilename != null ? ImageFile.FromFilename(linuxOptions.option_linux_icon) : null;

            if ((null == gameIcon) || (gameIcon.Format != ImageFormat.PNG))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Linux,,,game.Linux.Images.game_icon" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_LinuxIcon");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs a saved Mac device unless the IDE runs on a Mac, plus a non-empty app id and
        /// output directory.
        /// </summary>
        public static bool CheckMacPlatformSettings()
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("Mac");
            var platformTargetInfo = manager.Save();

            if (platformTargetInfo.Count == 0 && global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Mac)
            {
                String strMessage = CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacDevice";
                StudioConsole.WriteLine(eOutputStream.Error, strMessage);
                return false;
            }

            GMMacOptions macOptions = GetPlatformOptions<GMMacOptions>();

            if (String.IsNullOrEmpty(macOptions.option_mac_app_id))
            {
                String strMessage = "open_options_editor,macOS,,,game.macOS.General.Product Information.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacID";
                StudioConsole.WriteLine(eOutputStream.Error, strMessage);
                return false;
            }

            if (String.IsNullOrEmpty(macOptions.option_mac_output_dir))
            {
                String strMessage = "open_options_editor,macOS,,,game.macOS.General.Product Information.app_output" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacAppOutput";
                StudioConsole.WriteLine(eOutputStream.Error, strMessage);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Expands macros in both game names and stores the results back in the options object,
        /// then returns true.
        /// </summary>
        public static bool CheckOperaGXPlatformSettings(string runtime)
        {
            GMOperaGXOptions platformOptions = GetPlatformOptions<GMOperaGXOptions>();

            // Replace macros for validation
            String strGameName = MacroExpansion.Expand(platformOptions.option_operagx_game_name);
            platformOptions.option_operagx_game_name = strGameName;

            // Replace macros for validation
            String strGameNameForSectionA = MacroExpansion.Expand(platformOptions.option_operagx_mod_game_name);
            platformOptions.option_operagx_mod_game_name = strGameNameForSectionA;

            return true;
        }

        /// <summary>
        /// Checks the SDK folder with its sce_module and host tool folders and orbis-bin.exe, then
        /// the tools folder with orbis-ctrl.exe. For YYC, visual_studio_path must exist and end in
        /// .bat. On success RequiresSubst takes ps4_preferences.use_subst.
        /// </summary>
        public static bool CheckPS4PlatformSettings(string runtime)
        {
            //Check SDK exists
            if (!Directory.Exists(Preferences.ps4_preferences.sdk_dir) || 
                !Directory.Exists(Path.Combine(Preferences.ps4_preferences.sdk_dir, "target", "sce_module"))|| 
                !Directory.Exists(Path.Combine(Preferences.ps4_preferences.sdk_dir, "host_tools", "bin")) ||
                !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.ps4_preferences.sdk_dir, "host_tools", "bin", "orbis-bin.exe")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4SDK", "open_prefs_tree");
                return false;
            }

            if (!Directory.Exists(Preferences.ps4_preferences.tools_dir) || 
                !Directory.Exists(Path.Combine(Preferences.ps4_preferences.tools_dir, "Tools", "Target Manager Server", "bin")) ||
                !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.ps4_preferences.tools_dir, "Tools", "Target Manager Server", "bin", "orbis-ctrl.exe")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4Tools", "open_prefs_tree");
                return false;
            }

            if (runtime == "YYC")
            {
                if (!File.Exists(Preferences.ps4_preferences.visual_studio_path) || !Preferences.ps4_preferences.visual_studio_path.EndsWith(".bat"))
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4VSPath", "open_prefs_tree");
                    return false;
                }
            }

            RequiresSubst = Preferences.ps4_preferences.use_subst;
            return true;
        }

        /// <summary>
        /// Same order as the PS4 check, but it tests the SDK and tools folders without probing
        /// executables, then sets RequiresSubst from ps5_preferences.use_subst.
        /// </summary>
        public static bool CheckPS5PlatformSettings(string runtime)
        {
            //Check PS5 SDK exists
            if (!Directory.Exists(Preferences.ps5_preferences.sdk_dir) || 
                !Directory.Exists(Path.Combine(Preferences.ps5_preferences.sdk_dir, "target", "sce_module")) || 
                !Directory.Exists(Path.Combine(Preferences.ps5_preferences.sdk_dir, "host_tools", "bin")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5SDK", "open_prefs_tree");
                return false;
            }

            if (!Directory.Exists(Preferences.ps5_preferences.tools_dir) || !Directory.Exists(Path.Combine(Preferences.ps5_preferences.tools_dir, "Tools", "Target Manager Server", "bin")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5Tools", "open_prefs_tree");
                return false;
            }

            if (runtime == "YYC")
            {
                if (!File.Exists(Preferences.ps5_preferences.visual_studio_path) || !Preferences.ps5_preferences.visual_studio_path.EndsWith(".bat"))
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5VSPath", "open_prefs_tree");
                    return false;
                }
            }

            RequiresSubst = Preferences.ps5_preferences.use_subst;
            return true;
        }

        public static bool CheckRedditPlatformSettings(string runtime)
        {
            GMRedditOptions platformOptions = GetPlatformOptions<GMRedditOptions>();

            // Replace macros for validation
            String strGameName = MacroExpansion.Expand(platformOptions.option_reddit_game_name);
            platformOptions.option_reddit_game_name = strGameName;

            return true;
        }

        /// <summary>
        /// Revises the nmeta files before validating. The SDK folder needs TargetTools and the
        /// clang compiler, and the expanded nmeta path must exist. When packaging with publish
        /// checks enabled, a missing legal information path only opens a prompt, and the check
        /// still passes. On success RequiresSubst takes the use_subst preference.
        /// </summary>
        public static bool CheckSwitch2PlatformSettings(string _runtime, bool _package)
        {
            GMSwitch2Options options = GetPlatformOptions<GMSwitch2Options>();
            options.adapter<GMSwitch2OptionsAdapter>().ReviseNMetaFiles();

            if (!Directory.Exists(Preferences.switch2_preferences.sdk_dir)
                || !Directory.Exists(Path.Combine(Preferences.switch2_preferences.sdk_dir, "TargetTools"))
                || !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.switch2_preferences.sdk_dir, "Compilers", "NintendoClang", "bin", "clang.exe")))
            {
                String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch2_NoSDK");
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Switch2.sdk_dir:" + strMessage, "open_prefs_tree");
                Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                return false;
            }

            string nmetaFile = MacroExpansion.Expand(options.option_switch2_project_nmeta);
            if (!File.Exists(nmetaFile))
            {
                String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch2_NoNMeta");
                StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + strMessage, "open_options_editor,Switch,,,game.Switch2.General.nmeta");
                Command.execute("open_options_editor", new List<ResourceBase> { options }, null, null, "game.Switch2.General.nmeta");
                return false;
            }

            if (_package &&
                options.option_switch2_check_nsp_publish_errors)
            {
                // XmlResolver set to null stops Load from resolving external DTDs or entities.
                XmlDocument nmeta = new XmlDocument { XmlResolver = null };
                nmeta.Load(nmetaFile);

                XmlNode node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
                bool bPresentOrExists = true;
                if (node == null)
                {
                    bPresentOrExists = false;
                }
                else
                {
                    string line = node.InnerText;
                    // The legal information path is accepted as given, or relative to the nmeta
                    // file's folder.
                    if (!File.Exists(line) && !File.Exists(Path.Combine(Path.GetDirectoryName(nmetaFile), line)))
                    {
                        bPresentOrExists = false;
                    }
                }

                // Path wasn't specified, or doesn't exist
                if (!bPresentOrExists && Switch2Confirm == null)
                {
                    // Only one prompt exists at a time. Choosing Yes opens a web page in the
                    // browser, and the field clears when the dialog is destroyed.
                    Switch2Confirm = ConfirmDialog.ShowDialog("YesNoDialog", (_result) =>
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                        {
                            IDE.OpenBrowser("https://slim.mng.nintendo.net/slim/home");
                        }
                    }, "Build_Switch2_NoNMetaSlim_Message", "Configuration_Problem");
                    Switch2Confirm.OnDestroyed.DoEveryTime(_ => Switch2Confirm = null);
                }
            }

            RequiresSubst = Preferences.switch2_preferences.use_subst;
            return true;
        }

        /// <summary>
        /// Same steps as CheckSwitch2PlatformSettings, using the Switch preferences and options,
        /// plus a NEX library check at the end.
        /// </summary>
        public static bool CheckSwitchPlatformSettings(string _runtime, bool _package)
        {
            GMSwitchOptions options = GetPlatformOptions<GMSwitchOptions>();
            options.adapter<GMSwitchOptionsAdapter>().ReviseNMetaFiles();

            if (   !Directory.Exists(Preferences.switch_preferences.sdk_dir)
                || !Directory.Exists(Path.Combine(Preferences.switch_preferences.sdk_dir, "TargetTools"))
                || !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.switch_preferences.sdk_dir, "Compilers", "NintendoClang", "bin", "clang.exe")))
            {
                String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoSDK");
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Switch.sdk_dir:" + strMessage, "open_prefs_tree");
                Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
                return false;
            }

            string nmetaFile = MacroExpansion.Expand(options.option_switch_project_nmeta);
            if (!File.Exists(nmetaFile))
            {
                String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoNMeta");
                StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + strMessage, "open_options_editor,Switch,,,game.Switch.General.nmeta");
                Command.execute("open_options_editor", new List<ResourceBase> { options }, null, null, "game.Switch.General.nmeta");
                return false;
            }
            
            if (_package &&
                options.option_switch_check_nsp_publish_errors)
            {
                XmlDocument nmeta = new XmlDocument { XmlResolver = null };
                nmeta.Load(nmetaFile);
                
                XmlNode node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
                bool bPresentOrExists = true;
                if (node == null)
                {
                    bPresentOrExists = false;
                }
                else
                {
                    string line = node.InnerText;
                    if (!File.Exists(line) && !File.Exists(Path.Combine(Path.GetDirectoryName(nmetaFile), line)))
                    {
                        bPresentOrExists = false;
                    }
                }

                // Path wasn't specified, or doesn't exist
                if (!bPresentOrExists && SwitchConfirm == null)
                {
                    SwitchConfirm = ConfirmDialog.ShowDialog("YesNoDialog", (_result) =>
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                        {
                            IDE.OpenBrowser("https://slim.mng.nintendo.net/slim/home");
                        }
                    }, "Build_Switch_NoNMetaSlim_Message", "Configuration_Problem");
                    SwitchConfirm.OnDestroyed.DoEveryTime(_ => SwitchConfirm = null);
                }
            }
            
            // With NEX libraries enabled, a sibling folder named sdk_dir plus "-NEX" must exist,
            // e.g. D:\Sdk needs D:\Sdk-NEX.
            if (options.option_switch_enable_nex_libraries && 
                !Directory.Exists(Preferences.switch_preferences.sdk_dir+"-NEX"))
            {
                String strMessage = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoNEXSDK");
                StudioConsole.WriteLine(eOutputStream.Error, "{}:" + strMessage);
                return false;
            }

            RequiresSubst = Preferences.switch_preferences.use_subst;
            return true;
        }

        /// <summary>
        /// Same steps as WriteiOSTargetOptions, using the tvos device manager.
        /// </summary>
        public static void WritetvOSTargetOptions(string runtime)
        {
            var manager = User.DeviceManager.GetPlatformDeviceManager("tvos");
            var platformTargetInfo = manager.Save();

            var toWrite = platformTargetInfo.ContainsKey(User.TargetManager.Device) ? new Dictionary<string, object>((Dictionary<string, object>)platformTargetInfo[User.TargetManager.Device]) : new Dictionary<string, object>();

            if (toWrite.ContainsKey("hostmac"))
            {
                var macManager = User.DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
                var macData = macManager.GetMacDetails((string)toWrite["hostmac"]);
                if (macData == null && global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac)
                    macData = new Dictionary<string, object>();

                foreach (var kvPair in macData)
                {
                    if (kvPair.Key == "displayname")
                        continue;

                    toWrite.Add(kvPair.Key, kvPair.Value);
                }
            }

            toWrite["runtime"] = runtime;

            string cfg = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(toWrite);

            FileIO.CreateFolder(SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(TargetOptions));
            File.WriteAllLines(TargetOptions, new List<string> { cfg });
        }

        /// <summary>
        /// Checks whether everything necessary is ready for a tvOS build
        /// </summary>
        public static bool CheckTVOSPlatformSettings()
        {
            // A tvOS build needs at least one saved device and a remote install path.
            var manager = User.DeviceManager.GetPlatformDeviceManager("tvos");
            var platformTargetInfo = manager.Save();

            if (platformTargetInfo.Count == 0)
            {
                StudioConsole.WriteLine(eOutputStream.Error, CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_tvOSDevice");
                return false;
            }

            if (String.IsNullOrEmpty(Preferences.tvos_preferences.remote_install_path))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.tvOS.remote_install_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_tvOSPath", "open_prefs_tree");
                return false;
            }

            return true;
        }

        public static bool CheckWASMPlatformSettings(string runtime)
        {
            return true;
        }

        /// <summary>
        /// Fails when no project or options are loaded. Packaging requires a display name, an
        /// executable name and an ICO icon. For YYC, visual_studio_path must exist and end in .bat.
        /// Plain runs with other runtimes pass.
        /// </summary>
        public static bool CheckWindowsPlatformSettings(string _runtime, bool _package)
        {
            if (ProjectInfo.Current == null)
                return false;

            GMMainOptions GameOptions = ProjectInfo.Current.GetOptions<GMMainOptions>();
            GMWindowsOptions WindowsOptions = ProjectInfo.Current.GetOptions<GMWindowsOptions>();

            if ((GameOptions == null) || (WindowsOptions == null))
                return false;


            GMWindowsOptions options = WindowsOptions;

            if (_package && String.IsNullOrWhiteSpace(options.option_windows_display_name))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Main,,,game.Main Options.General.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsPackageName");
                return false;
            }

            if (_package && String.IsNullOrWhiteSpace(options.option_windows_executable_name))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Main,,,game.Main Options.General.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsExeName");
                return false;
            }

            if (_package)
            {
                ImageFile gameIcon = (!String.IsNullOrEmpty(options.option_windows_icon) ? ImageFile.FromFilename(options.option_windows_icon) : null);
                if (gameIcon == null || ImageFormat.ICO != gameIcon.Format)
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Windows,,,game.Windows.Images.game_icon" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsIcon");
                    return false;
                }
            }

            //Checks for YYC
            if ("YYC" == _runtime)
            {
                if (!File.Exists(Preferences.windows_preferences.visual_studio_path) || !Preferences.windows_preferences.visual_studio_path.EndsWith(".bat"))
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Windows.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsVSPath", "open_prefs_tree");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the tools folder with xbconnect.exe, the SDK folder with GRDK/grdk.ini, and the
        /// edition recorded in grdk.ini. For YYC it also checks the .bat path, then sets
        /// RequiresSubst from use_subst.
        /// </summary>
        public static bool CheckXboxSeriesXSPlatformSettings(string runtime)
        {
            //Check tools installation first
            if (!Directory.Exists(Preferences.xboxseriesxs_preferences.tools_dir) || !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.tools_dir, "bin", "xbconnect.exe")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSTools", "open_prefs_tree");
                return false;
            }

            //Check SDK exists
            if (!Directory.Exists(Preferences.xboxseriesxs_preferences.sdk_dir) || !File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.sdk_dir, "GRDK", "grdk.ini")))
            {
                StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSSDK", "open_prefs_tree");
                return false;
            }

            if (Directory.Exists(Preferences.xboxseriesxs_preferences.sdk_dir) && 
                File.Exists(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.sdk_dir, "GRDK", "grdk.ini")))
            {
                bool isCorrectVersion = true;
                FileSystem.ReadText(SolbeTec.Core.Utils.FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.sdk_dir, "GRDK", "grdk.ini"),

                (_res,_ud) =>
                {
                    // Lines are split on either newline form, and each must be exactly key=value.
                    // The _xbld_edition key matches in any case, its value must equal
                    // SUPPORTED_XBOXSERIESXS_VERSION exactly, and a file without the key counts as
                    // the wrong version. A line with a second '=' splits into three parts and is
                    // ignored.
                    foreach (string line in _res.ToString().Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] lineParsed = line.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (lineParsed.Length == 2 && lineParsed[0].ToLower() == "_xbld_edition")
                        {
                            if (lineParsed[1] != XboxSeriesXSPreferences.SUPPORTED_XBOXSERIESXS_VERSION)
                            {
                                isCorrectVersion = false;
                            }
                            // Leaves the callback at the first edition line, so later lines are
                            // not read.
                            return;
                        }
                    }
                    isCorrectVersion = false;
                }).wait();

                if (!isCorrectVersion)
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSSDKVersion;" + XboxSeriesXSPreferences.SUPPORTED_XBOXSERIESXS_VERSION, "open_prefs_tree");
                    return false;
                }
            }

            if ("YYC" == runtime)
            {
                if (!File.Exists(Preferences.xboxseriesxs_preferences.visual_studio_path) || !Preferences.xboxseriesxs_preferences.visual_studio_path.EndsWith(".bat"))
                {
                    StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSVSPath", "open_prefs_tree");
                    return false;
                }
            }

            RequiresSubst = Preferences.xboxseriesxs_preferences.use_subst;

            return true;
        }

        private enum DetectParseMode
        {
            PARSE_SUPPORTED_DEVICES = 0,      //The % supported devices mode
            PARSE_SUPPORTED_RUNTIME = 1,      //The = supported runtime mode
            PARSE_AVAILABLE_DEVICES = 2,      //The # available devices mode
            PARSE_UNKNOWN = 3,                //This mode is where the output determines the mode
        }

        //The mutex object
        static System.Threading.Mutex mBuildMutex = new System.Threading.Mutex();
        /// <summary>
        /// Set by the PS4, PS5, Switch, Switch2 and Xbox checks, and read by
        /// CreateDefaultEnvironment to decide on subst mapping.
        /// </summary>
        internal static bool RequiresSubst = false;

        //Current Build
        private static eBuildType mBuildActive = eBuildType.Nothing;
        /// <summary>
        /// Backing field for BuildProcess; assignments go through the property so the IDE is
        /// notified.
        /// </summary>
        private static CmdProcess mBuildProcess = null;
        /// <summary>
        /// Macro values for the current build, keyed by bare macro name. They are set when a build
        /// starts, may be rewritten with subst drive paths, and are cleared when the build
        /// finishes.
        /// </summary>
        private static Dictionary<string, string> Macros = null;

        //Mapped Paths
        private static List<string> MappedPaths = null;

        //Random Number Gen, and cached random number
        private static Random mDestRandom = new Random();
        /// <summary>
        /// Redrawn from mDestRandom at each build start, and written in hex into the destination
        /// folder name.
        /// </summary>
        internal static int DestRandom = 0;
        /// <summary>
        /// Reset to an empty string when a build finishes.
        /// </summary>
        public static string PackageType = "";

    }
}
