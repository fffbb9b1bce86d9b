namespace SolbeTec
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ProjectTool;
    using SolbeTec.Core.Utils;
    using SolbeTec.Core.Utils.Preferences;
    using SolbeTec.FileAPI;
    using SolbeTec.Plugins;
    using SolbeTec.Plugins.RecentFiles;
    using SolbeTec.Resources;
    using SolbeTec.User;

    /// <summary>
    /// The IDE shell's own state (the members the plugins call on IDE): the open project's life (open, save, close,
    /// on the resource model through the same ProjectLoader calls as ProjectTool's PROJECT OPEN/SAVE/CLOSE), the
    /// project events, input blocking, the signed-in user, the folders and macros of the user.
    /// </summary>
    public partial class IDE
    {
        /// <summary>What OnProjectLoaded hands its listeners: the project now open.</summary>
        public class ProjectLoadedMessage
        {
            public GMProject Project { get; }

            /// <summary>True when the load converted the project to another format version.</summary>
            public bool WasVersionChanged { get; }

            public ProjectLoadedMessage(GMProject _project, bool _wasVersionChanged = false)
            {
                Project = _project;
                WasVersionChanged = _wasVersionChanged;
            }
        }

        public static GUI.WindowManager WindowManager => GUI.WindowManager.Instance;

        /// <summary>The signed-in account (the start hands in the sign-in service's).</summary>
        public static IUserAccount CurrentUser { get; set; }

        public static readonly int MasterDesktopID = 0;
        public static bool IsNewBeta => false;
        public static bool IsBeta => false;
        /// <summary>Whether the store's client library started (this IDE is not the store's build).</summary>
        public static bool SteamInitialised => false;

        /// <summary>The IDE's own font.</summary>
        public static string DefaultFont => "Open Sans";
        public static int DefaultFontSize => 12;
        public static Graphics.eFontStyleFlags DefaultFontStyle => Graphics.eFontStyleFlags.Normal;
        public static Graphics.eRenderMode DefaultFontStyleAA => Graphics.eRenderMode.DEFAULT;
        public static string DefaultFontStyleName => "Regular";
        public static bool IsLTS => false;

        /// <summary>The frames run since the start, and the time between the last two.</summary>
        public static int FPSLoopCount { get; private set; }
        public static TimeSpan DeltaTime { get; private set; }
        /// <summary>Whether the frame loop slept (idle) before the last frame, and how often it has.</summary>
        public static bool Slept { get; set; }
        public static int SleptCount { get; set; }
        /// <summary>Set when a developer changes the skin, before the skin preference is written.</summary>
        public static bool IsDevSkinReload { get; set; }

        /// <summary>Reads the skin in the folder again (the layouts are read from their files each time they are made).</summary>
        public static void ReloadSkin(string _skinFolder)
        {
            StudioConsole.WriteLine("Reloading skin " + _skinFolder);
            GUI.Layout.LayoutManager.AddSkinFolder(_skinFolder);
        }

        private static void CountFrame(TimeSpan _delta)
        {
            FPSLoopCount++;
            DeltaTime = _delta;
        }

        /// <summary>
        /// The IDE's release channels; IDE, Stable and Monthly: the kinds of IDE build a package can set a minimum
        /// version for (the running IDE, the stable and monthly releases).
        /// </summary>
        public enum eBuildType
        {
            eBuildType_Public,
            eBuildType_LTS,
            eBuildType_Beta,
            eBuildType_Alpha,
            eBuildType_Debug,
            IDE,
            Stable,
            Monthly,
        }

        public static eBuildType GetIDEBuildType() => IsLTS ? eBuildType.eBuildType_LTS : IsNewBeta ? eBuildType.eBuildType_Beta : eBuildType.eBuildType_Public;

        /// <summary>The IDE's version: the version of its program.</summary>
        public static Version IDEVersion => (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(IDE).Assembly).GetName().Version;

        /// <summary>Publishing to the Reddit platform: a feature of the account's licence.</summary>
        public static bool Reddit_FeatureAllowed => CurrentUser != null && CurrentUser.IsFeatureAllowed("reddit");

        public static WeakEvent<Action> OnUserChanged = new WeakEvent<Action>();
        public static WeakEvent<Action> OnLicenseChanged = new WeakEvent<Action>();
        /// <summary>Raised with the project file as a project starts to open.</summary>
        public static WeakEvent<Action<string>> OnProjectLoadBegun = new WeakEvent<Action<string>>();
        public static WeakEvent<Action> OnCompleteLayoutRestore = new WeakEvent<Action>();
        public static WeakEvent<Action<bool, Exception>> OnProjectSaved = new WeakEvent<Action<bool, Exception>>();
        /// <summary>Raised by Shutdown (with whether the IDE restarts).</summary>
        public static WeakEvent<Action<bool>> OnShutdown = new WeakEvent<Action<bool>>();

        /// <summary>The older-format project that a "save as" is to convert.</summary>
        public static string ProjectToBeConverted = string.Empty;
        public static bool ProjectClosing { get; private set; }
        public static bool IsProjectLoadingComplete { get; private set; }
        public static bool InputBlocked { get; private set; }
        public static bool Exiting { get; private set; }

        /// <summary>The user's folder of the IDE: its preferences file and caches.</summary>
        public static string UserFolder { get; private set; }

        public static string MyProjectsFolder
        {
            get
            {
                string path = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyProjectsFolder");
                return string.IsNullOrEmpty(path) ? MacroExpansion.Expand("${my_projects_directory}") : path;
            }
        }

        /// <summary>The user's project templates (a folder of .yyz each), by default Templates in the projects folder.</summary>
        public static string MyTemplateProjectsFolder => PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyTemplateProjectsFolder");

        /// <summary>
        /// Starts the shell's state: the macros, the file system, the localisation and the preferences kept in the
        /// user folder (${LocalApplicationData}/SolbeTec/IDE unless given); the IDE's own folder for all its users is
        /// ${CommonApplicationData}/SolbeTec unless given.
        /// </summary>
        public static void Initialise(string _userFolder = null, string _systemFolder = null)
        {
            MacroExpansion.Initialise();
            UserFolder = _userFolder ?? MacroExpansion.Expand("${LocalApplicationData}/SolbeTec/IDE");
            MacroExpansion.SetMacro("user_directory", UserFolder);
            // The IDE's own folder for all its users: its system files (its logs), the plugin packages installed as
            // plugins, the central prefab libraries.
            MacroExpansion.SetMacro("system_directory", _systemFolder ?? MacroExpansion.Expand("${CommonApplicationData}/SolbeTec"));
            Log.StartLogFile("${system_directory}/ui.log");
            MacroExpansion.SetMacro("temp_directory", MacroExpansion.Expand("${TempPath}/SolbeTec"));
            GUI.WindowManager.OnProcess.DoEveryTime(CountFrame);
            MacroExpansion.SetMacro("my_projects_directory", MacroExpansion.Expand("${UserProfile}/SolbeTecProjects"));
            MacroExpansion.SetMacro("project_dir", string.Empty);
            MacroExpansion.SetMacro("temp_directory", Path.Combine(Path.GetTempPath(), "SolbeTec", "IDE"));
            User.UserPrefs.GeneralSettings.CreateTempDirectory();
            MacroExpansion.SetMacro("my_template_projects_directory", MyTemplateProjectsFolder);
            // The caches the IDE keeps of a project (icons...) go under its folder of the project's cache name.
            MacroExpansion.SetMacro("ide_cache_directory", Path.Combine(UserFolder, "Cache"));
            // The package manager (gmpm, this tree's 019, beside the program).
            MacroExpansion.SetMacro("gmpm_path", Path.Combine(AppContext.BaseDirectory, "gmpm.dll"));
            // The central folder of the prefab libraries installed for the IDE.
            ProjectInfo.PrefabCentralPaths = new Resources.Prefabs.PrefabCentralPaths(MacroExpansion.Expand("${system_directory}/Prefabs"));
            MacroExpansion.SetMacro("system_cache_directory", Path.Combine(UserFolder, "Cache"));
            FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
            FileIO.SetDefaultFileFunctions();
            // The model asks for a save of the open project (after a load, which marks every asset to be written in the
            // current format, and after changes it makes on its own): the IDE saves it, on the GUI's thread.
            FileIO.onRequestProjectSave = RequestProjectSave;
            Language.Initialise();
            // The project tool's global arguments (the conversion folder, format...) that its loader reads.
            GMTool.GMTool.Initialise(new Dictionary<string, GMTool.Commands.ICommand>(), new global::ProjectTool.Commands.GlobalArgs(), Array.Empty<string>());
            TextEditorManager.Initialise();
            RegisterBookmarkShortcuts();
            Command.add(BlockSave, "save_blocked", "save_blocked", "Project saving waits");
            Command.add(UnblockSave, "save_unblocked", "save_unblocked", "Project saving may go on");
            // The shell's own general settings.
            PreferencesManager.Register("machine.General Settings.Help.Manual_Language", "English");
            PreferencesManager.Load(Path.Combine(UserFolder, "local_settings.json"));
            PreferencesManager.Register("machine.General Settings.Paths.IDE.MyTemplateProjectsFolder", FileAPIPath.Combine(MyProjectsFolder, "Templates"));
            MacroExpansion.SetMacro("my_template_projects_directory", MyTemplateProjectsFolder);
            Directory.CreateDirectory(MyTemplateProjectsFolder);
            RecentProjects.Load(UserFolder);
            // Undo and redo act on the editor the user is in.
            SolbeTec.GUI.WindowManager.OnFocusChange.DoEveryTime(UndoManager.FocusChanged);
        }

        private static readonly object ms_saveLock = new object();
        private static List<Action<bool>> ms_saveRequests;

        /// <summary>
        /// The model's request for a save of the open project: the IDE saves it at its next frame, once for the
        /// requests made until then, and hands each whether it was written (a project closed meanwhile is not saved,
        /// and its requests get no answer).
        /// </summary>
        private static void RequestProjectSave(Action<bool> _onCompletion)
        {
            lock (ms_saveLock)
            {
                if (ms_saveRequests != null)
                {
                    ms_saveRequests.Add(_onCompletion);
                    return;
                }
                ms_saveRequests = new List<Action<bool>> { _onCompletion };
            }
            GUI.WindowManager.DoLaterOnMainThread(() =>
            {
                List<Action<bool>> requests;
                lock (ms_saveLock)
                {
                    requests = ms_saveRequests;
                    ms_saveRequests = null;
                }
                if (ProjectManager.Current != null && requests.Count > 0)
                    SaveProjectIncremental((_success, _exception) => requests.ForEach(_request => _request?.Invoke(_success)));
            });
        }

        public static bool IsFeatureEnabled(string _featureFlag, bool considerDevelopmentMode = false) => CorePlugins.CorePlugins.IsFeatureEnabled(_featureFlag);

        /// <summary>The package manager comes with every licence, the free one too: it waits only for the account to be known.</summary>
        public static bool PackageManager_FeatureAllowed => CurrentUser != null;

        /// <summary>The new runtime's packages: a feature of the account's licence.</summary>
        public static bool GMRT_FeatureAllowed => CurrentUser != null && CurrentUser.IsFeatureAllowed("gmrt");

        /// <summary>Answers whether a package is installed or being installed (the package manager plugin sets it).</summary>
        public static Packages.IAvailablePackageChecker AvailablePackageChecker { get; set; }

        /// <summary>Runs the action once the project's layout has been restored (now when it has been).</summary>
        public static void OnCompleteLayoutRestoreDo(Action _action)
        {
            if (IsProjectLoadingComplete)
                _action();
            else
                OnCompleteLayoutRestore.DoOnce(_action);
        }

        /// <summary>While a background job writes project files (save_blocked ... save_unblocked), a save waits for it.</summary>
        public static bool SaveBlocked { get; private set; }

        private static Action ms_saveWaiting;

        private static void BlockSave()
        {
            SaveBlocked = true;
        }

        private static void UnblockSave()
        {
            SaveBlocked = false;
            var save = ms_saveWaiting;
            ms_saveWaiting = null;
            save?.Invoke();
        }

        /// <summary>Shows the progress of a background job (the window manager's bar of that id).</summary>
        public static void UpdateProgressBar(string _id, float _progress) => WindowManager.UpdateProgressBar(_id, _progress);

        public static void CompleteProgressBar(string _id) => WindowManager.CompleteProgressBar(_id);

        public static void BlockInput()
        {
            InputBlocked = true;
        }

        public static void UnblockInput()
        {
            InputBlocked = false;
        }

        /// <summary>Whether the project file is in the format the IDE opens (else it is converted first).</summary>
        public static bool IsProjectInLatestFormat(string _projectPath)
        {
            return ProjectLoader.GetProjectFormat("VERS0").CanLoad(_projectPath);
        }

        /// <summary>
        /// Opens the project (closing the one open): loads it on the resource model, makes it current and raises
        /// OnProjectLoaded. A missing or unloadable file is reported (console and a warning dialog); returns
        /// whether it opened.
        /// </summary>
        public static bool OpenProject(string _projectPath, string _analyticsEvent)
        {
            if (ProjectManager.Current != null)
                CloseProjectImmediate();

            IsProjectLoadingComplete = false;
            OnProjectLoadBegun.Throw(_projectPath);
            DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(_projectPath);

            string loadPath = _projectPath;
            LoadResult result = ProjectLoader.Load(ref loadPath, "VERS0");
            if (!result.Success || ProjectInfo.Current == null)
            {
                StudioConsole.WriteLine("Could not open project '" + _projectPath + "': " + result.Message);
                MessageDialog.ShowWarning("Dialog_Error", "ProjectLoad_Failed", _projectPath, result.Message);
                DoCleanupOnLoadProjectFailure();
                return false;
            }

            SetProjectPathMacros(loadPath);
            MacroExpansion.SetMacro("project_name", ProjectInfo.Current.name);
            StudioConsole.WriteLine("Opened project '" + loadPath + "'");

            // Its links into prefab libraries are resolved (as the model's prefab loader does) when the libraries are all
            // there; else they stay open for the missing-prefab handler.
            if (MissingPrefabLibraries(ProjectInfo.Current).Count == 0)
            {
                try
                {
                    ProjectInfo.Current.ResolvePrefabLinks(new Resources.YYPSerialiser.SerialiserSettings(), new Resources.Prefabs.PrefabSearchPaths(ProjectInfo.PrefabCentralPaths, ProjectInfo.Current.LocalPrefabsPath));
                }
                catch (Resources.YYPSerialiser.ExceptionTypes.YYPSerialiserLoadingAggregateException e)
                {
                    StudioConsole.WriteLine("Prefab links of '" + loadPath + "' not resolved: " + string.Join("; ", e.Exceptions.Select(_e => _e.Message)));
                }
            }

            // The project's changes are recorded for undo from now on (not while it loaded).
            ProjectInfo.Current.ProjectUndo.IsActive = true;
            IsProjectLoadingComplete = true;
            OnProjectLoaded.Throw(new ProjectLoadedMessage(ProjectInfo.Current));
            // Listed by the name the project has once loaded (a new project is renamed from its template's then).
            RecentProjects.Add(loadPath, ProjectInfo.Current.name);
            OfferMissingPrefabLibraries(loadPath);
            UserPrefs.ProjectLayout.Restore();
            OnCompleteLayoutRestore.Throw();
            Analytics_Send(_analyticsEvent);
            return true;
        }

        /// <summary>
        /// The prefab libraries the project links that no prefab folder holds (neither the project's "prefabs" folder
        /// nor the central one), by package ID and version.
        /// </summary>
        public static List<string> MissingPrefabLibraries(GMProject _project)
        {
            var search = new Resources.Prefabs.PrefabSearchPaths(ProjectInfo.PrefabCentralPaths, _project.LocalPrefabsPath);
            var missing = new List<string>();
            foreach (string link in _project.PatchupReferences.Keys)
            {
                if (Resources.Prefabs.PrefabLink.TryParse(link, out string library, out _) && !missing.Contains(library) && search.FindLibraryYYP(library) == null)
                    missing.Add(library);
            }
            return missing;
        }

        /// <summary>
        /// Hands the open project's missing prefab libraries to the missing-prefab handler, which offers to reinstall
        /// them from the package registry. When it is done the project opens again if they all came back; else the
        /// user is offered to open it with the links into the libraries still missing removed (set to null, as the
        /// project tool's LINKS NULL does).
        /// </summary>
        private static void OfferMissingPrefabLibraries(string _projectPath)
        {
            var missing = MissingPrefabLibraries(ProjectInfo.Current);
            if (missing.Count == 0 || !Command.IsKnown("HandleMissingPrefabs"))
                return;
            // The project opens again (or has its links removed) once the handler is done: the save the load asked for
            // is not made meanwhile, as it would write the links into the missing libraries as null.
            lock (ms_saveLock)
                ms_saveRequests?.Clear();
            Command.execute("HandleMissingPrefabs", missing, _projectPath, (Action<Dictionary<string, bool>>)(_found =>
            {
                var stillMissing = missing.Where(_library => !_found.TryGetValue(_library, out bool found) || !found).ToList();
                if (stillMissing.Count == 0)
                {
                    CloseProject(() => OpenProject(_projectPath, "open_project"), false);
                    return;
                }
                MessageDialog.ShowYesNoDialog("ProjectMissingPrefabs_RemoveLinks", () =>
                {
                    CloseProjectImmediate();
                    Resources.ProjectTool.Run($"LINKS NULL SOURCE=\"{_projectPath}\" PREFABSFOLDER=\"{ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath}\"", null);
                    OpenProject(_projectPath, "open_project");
                }, null, "", null, new[] { Path.GetFileNameWithoutExtension(_projectPath), string.Join(", ", stillMissing) });
            }));
        }

        /// <summary>
        /// Closes the open project through the shell's close request (which asks to save a changed project when
        /// _requestSave), then runs _onClosed. Without a project, _onClosed runs at once.
        /// </summary>
        public static void CloseProject(Action _onClosed, bool _requestSave = true)
        {
            if (ProjectManager.Current == null)
            {
                _onClosed?.Invoke();
                return;
            }

            Action close = () =>
            {
                CloseProjectImmediate();
                _onClosed?.Invoke();
            };
            if (Command.IsKnown("request_close_project"))
                Command.execute("request_close_project", _requestSave, close);
            else
                close();
        }

        /// <summary>Closes the open project without asking: the windows of its layout close, then the model.</summary>
        public static void CloseProjectImmediate()
        {
            if (ProjectManager.Current == null)
                return;

            ProjectClosing = true;
            try
            {
                UserPrefs.ProjectLayout.Save();
                Command.execute("before_close_project_layout");
                Command.execute("close_project_layout");
                StudioConsole.WriteLine("Closed project '" + ProjectInfo.GetProjectPath(ProjectManager.Current) + "'");
                ProjectLoader.Close();
                ProjectLoader.ProjectLoadResult = null;
                IsProjectLoadingComplete = false;
                DefaultMacros.ProjectDir = string.Empty;
                DefaultMacros.ProjectFullFilePath = string.Empty;
                MacroExpansion.SetMacro("project_dir", string.Empty);
                MacroExpansion.SetMacro("options_dir", string.Empty);
                MacroExpansion.SetMacro("project_full_filename", string.Empty);
                OnProjectClosed.Throw();
            }
            finally
            {
                ProjectClosing = false;
            }
        }

        /// <summary>Drops what a failed open left behind, so that no half-loaded project stays current.</summary>
        public static void DoCleanupOnLoadProjectFailure()
        {
            ProjectLoader.Close();
            ProjectLoader.ProjectLoadResult = null;
            IsProjectLoadingComplete = false;
            DefaultMacros.ProjectDir = string.Empty;
            DefaultMacros.ProjectFullFilePath = string.Empty;
            UnblockInput();
            // The project whose load began (OnProjectLoadBegun) is gone: its listeners stop waiting for it.
            OnProjectClosed.Throw();
        }

        /// <summary>Saves the open project where it is; _onComplete gets whether it was written.</summary>
        public static void SaveProjectIncremental(Action<bool, Exception> _onComplete = null)
        {
            if (ProjectManager.Current == null)
            {
                _onComplete?.Invoke(false, null);
                return;
            }
            if (SaveBlocked)
            {
                StudioConsole.WriteLine("Saving waits for the project's files being written");
                ms_saveWaiting = () => SaveProjectIncremental(_onComplete);
                return;
            }

            OnProjectSaving.Throw();
            bool success = false;
            Exception exception = null;
            try
            {
                SaveHelper.SaveCodeFiles();
                success = ProjectLoader.Save(string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                exception = e;
            }
            SaveProjectComplete(success, exception);
            _onComplete?.Invoke(success, exception);
        }

        /// <summary>
        /// Saves the open project at the path (a "save as"): through the shell's save_project command, which moves
        /// the project there when _relocate, or keeps it where it was (a copy).
        /// </summary>
        public static void SaveProject(string _projectPath, bool _relocate)
        {
            if (ProjectManager.Current == null)
                return;

            OnProjectSaving.Throw();
            Command.execute("save_project", _projectPath, ProjectInfo.GetProjectPath(ProjectManager.Current), _relocate);
            if (_relocate)
            {
                // The project moved: its file, folders and cache folder are the new path's, and the plugins that keep one (037's icons) follow.
                SetProjectPathMacros(_projectPath);
                Command.execute("project_relocated");
            }
        }

        /// <summary>The macros naming where the open project is: its file, its folder, its options folder and its cache folder.</summary>
        private static void SetProjectPathMacros(string _projectPath)
        {
            DefaultMacros.ProjectFullFilePath = _projectPath;
            DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(_projectPath);
            MacroExpansion.SetMacro("project_dir", DefaultMacros.ProjectDir);
            // The project's options files (icons, splash screens...) are kept under its options folder.
            MacroExpansion.SetMacro("options_dir", Path.Combine(DefaultMacros.ProjectDir, "options"));
            MacroExpansion.SetMacro("project_full_filename", _projectPath);
            MacroExpansion.SetMacro("project_cache_directory_name", Path.GetFileName(UserPrefs.ProjectLayout.GetLayoutDirectory(_projectPath)));
        }

        /// <summary>Ends a save: raises OnProjectSaved.</summary>
        public static void SaveProjectComplete(bool _success, Exception _serialiseException)
        {
            StudioConsole.WriteLine(_success ? "Project saved" : "Project save failed" + (_serialiseException != null ? ": " + _serialiseException.Message : ""));
            OnProjectSaved.Throw(_success, _serialiseException);
        }

        /// <summary>Starts the conversion of an older-format project: the user picks where the converted copy goes.</summary>
        public static void ConvertProject(string _projectPath)
        {
            ProjectToBeConverted = _projectPath;
            Command.execute("convert_project_format");
        }

        /// <summary>Ends the IDE (the start stops reading the user's input); _restart asks for a new one.</summary>
        public static void Shutdown(bool _restart, bool _force, bool _closeProject)
        {
            if (_closeProject)
                CloseProjectImmediate();
            PreferencesManager.Save(true);
            Exiting = true;
            StudioConsole.WriteLine(_restart ? "IDE restarting" : "IDE exiting");
            OnShutdown.Throw(_restart);
        }

        /// <summary>Starts another instance of the IDE's program.</summary>
        public static void SpawnNewIDE()
        {
            // The program's own dll (the first of its command line), run by the dotnet host.
            var program = Environment.GetCommandLineArgs()[0];
            if (!string.IsNullOrEmpty(program))
                Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { program }, UseShellExecute = false, RedirectStandardInput = true })?.StandardInput.Close();
        }

        /// <summary>Hands the address to the OS's browser (headless: shown on the console).</summary>
        public static void OpenBrowser(string _url)
        {
            StudioConsole.WriteLine("Open in browser: " + MacroExpansion.Expand(_url));
        }

        /// <summary>The name of a project's kind (its default script type), as analytics and templates name it.</summary>
        public static string ProjectTypeName(eDefaultScriptType _scriptType) => _scriptType.ToString();

        /// <summary>The IDE window's title for the page or project shown.</summary>
        public static string FormatWindowTitle(string _name) => _name + " - SolbeTec";

        // Analytics is the maker's service: the stand-in sends nothing.
        public static void Analytics_Send(string _event, params object[] _args)
        {
        }

        public static void LogUsageCountAnalytic(string _event)
        {
        }

        public static void SendFatalErrorAnalytic(string _origin)
        {
        }

        /// <summary>Tells an internal developer of a fault in the IDE's own data (on the console).</summary>
        public static void FatalErrorWarning(string _message)
        {
            StudioConsole.WriteLine(_message);
        }

        public static void SendProjectCreatedAnalytic(params object[] _args)
        {
        }
    }
}
