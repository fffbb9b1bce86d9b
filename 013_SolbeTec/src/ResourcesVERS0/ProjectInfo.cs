using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Additional extension class to resource versioning
    /// </summary>
    public static partial class ProjectInfo
    {
        /// <summary>
        /// Storage for GMProjects that have been loaded
        /// </summary>
        private static List<GMProject> Projects = new List<GMProject>();

        /// <summary>
        /// Storage for the path of each loaded project
        /// </summary>
        private static Dictionary<GMProject, string> ProjectPaths = new Dictionary<GMProject, string>();

        /// <summary>The currently active project</summary>
        public static GMProject Current = null;

        /// <summary>The project that is currently being loaded</summary>
        private static GMProject mLoading = null;

        /// <summary>Contains the version description for the currently loading project </summary>
        public static SerialiseVersion ImportProjectVersion;

        private static eDefaultScriptType mNewScriptType = eDefaultScriptType.GML;

        /// <summary>Has this world been loaded by the GMSC Data Libraries </summary>
        public static bool UsingGMSCSerialiser = false;


        /// <summary>Are we converting a project </summary>
        public static bool Converting = false;

        /// <summary>Are we exporting a project </summary>
        public static bool Exporting = false;

        /// <summary>Are we importing a project </summary>
        public static bool ImportLoad = false;

        /// <summary>Are we importing a project </summary>
        public static bool Importing = false;

        /// <summary>
        /// Gets or sets whether or not the file watcher is enabled
        /// </summary>
        public static bool EnableFileWatcher { get; set; } = true;

        /// <summary>
        /// The project that is being loaded at the moment, if any.
        /// </summary>
        public static GMProject Loading
        {
            get => mLoading;
            // IsLoading is kept in step with the loading project here, so assigning Loading is the
            // only way the two stay consistent.
            set { mLoading = value; IsLoading = (value != null); }
        }

        /// <summary>
        /// Indicates whether or not a project is being loaded at the moment.
        /// </summary>
        public static bool IsLoading { get; set; } = false;

        /// <summary>
        /// Gets the paths for a given GMProject
        /// 
        /// Accepts null project for ease of use if your calling this from a child resource.
        /// </summary>
        public static string GetProjectPath(GMProject _project)
        {
            // A null project yields an empty string, while a project with no recorded path yields
            // null, so callers can tell the two cases apart.
            string returnValue = String.Empty;

            if (_project == null)
                return returnValue;

            if (!ProjectPaths.TryGetValue(_project, out returnValue))
                return null;

            return returnValue;
        }

        /// <summary>
        /// Adds the path found by parameter to the GMProject.
        /// </summary>
        public static void AddProjectPath(GMProject _project, string _path)
        {
            ProjectPaths[_project] = _path;
        }

        /// <summary>
        /// Removes the ProjectPath associated path, if exists.
        /// </summary>
        public static void RemoveProjectPath(GMProject _project)
        {
            ProjectPaths.Remove(_project);
        }

        /// <summary>
        /// Keeps the folder of the existing path and swaps the file name, e.g. a path ending in
        /// "Old.yyp" renamed to "New" ends in "New.yyp" in the same folder. Nothing is added when
        /// the project had no recorded path.
        /// </summary>
        public static void RenameProjectPath(GMProject _project, string _newName)
        {
            string _path = GetProjectPath(_project);
            string projectDir = FileIO.FolderName(_path);
            string newPath = FileIO.PathCombine(projectDir, _newName + ".yyp");
            if (ProjectPaths.Remove(_project))
                AddProjectPath(_project, newPath);
        }

        /// <summary>
        /// Changes an already set project path leading to that project to a new one
        /// </summary>
        public static void ChangeProjectPath(GMProject _project, string _newPath)
        {
            // Only replaces an existing entry; unlike AddProjectPath it never registers a new
            // project.
            if (ProjectPaths.ContainsKey(_project))
            {
                ProjectPaths[_project] = _newPath;
            }
        }

        /// <summary>
        /// Adds a project to the track list.
        /// </summary>
        public static void AddProject(GMProject _project)
        {
            // Duplicates are ignored, so adding the same project twice leaves one entry.
            if (Projects.Contains(_project))
            {
                return;
            }
            Projects.Add(_project);
        }

        /// <summary>
        /// Sets a project as the current one, if it exists
        /// </summary>
        public static void SetProjectAsCurrent(GMProject _project)
        {
            // A project that is not tracked is ignored and Current keeps its previous value.
            if (!Projects.Contains(_project)) return;
            Current = _project;
        }

        /// <summary>
        /// Closes the given project
        /// </summary>
        /// <param name="_project">The project to close</param>
        /// <returns>Whether or not it was closed</returns>
        public static bool CloseProject(GMProject _project)
        {
            // The path is dropped only when the project was tracked. Current is not cleared, so it
            // can still refer to a closed project.
            if (Projects.Remove(_project))
            {
                ProjectPaths.Remove(_project);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pauses or unpauses the file watcher
        /// Typically used to prevent changes notifying save conflicts with self
        /// </summary>
        public static void PauseFileWatcher(bool _paused)
        {
            // Does nothing when there is no current project or it has no watcher.
            if ((Current != null) && (Current.Watcher != null))
            {
                Current.Watcher.Enabled = !_paused;
            }
        }


        /// <summary>
        /// Controls the different deserialisation methods
        /// </summary>
        public enum ProjectLoadMethod
        {
            /// <summary>
            /// Tries the new deserialiser, than falls back on the original deserialiser if it fails.
            /// </summary>
            UseNewLoaderWithFallbackToOriginal = 0,
            /// <summary>
            /// Only tries to use the original deserialiser, and raises an exception when this fails.
            /// </summary>
            UseOriginalLoaderOnly = 1,
            /// <summary>
            /// Only tries to use the new deserialiser, and raises an exception when this fails.
            /// </summary>
            UseNewLoaderOnly = 2
        }

        /// <summary>
        /// Loads the resources for the project, overriding any currently stored project and data already held.
        /// </summary> 
        public static bool LoadProject(string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            return LoadProject(ProjectLoadMethod.UseNewLoaderWithFallbackToOriginal, _path, _setActive, _onSuccess, _onUpdate, _onFailed);
        }

        /// <summary>
        ///  queued project to defer loading until the current one has finished
        /// </summary>
        private class QueuedProject
        {
            public QueuedProject(ProjectLoadMethod _loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
            {
                loadMethod = _loadMethod;
                path = _path;
                setActive = _setActive;
                onSuccess = _onSuccess;
                onUpdate = _onUpdate;
                onFailed = _onFailed;
            }

            public ProjectLoadMethod loadMethod;
            public string path;
            public bool setActive;
            public ResourceBase.OnLoadSaveSuccess onSuccess;
            public ResourceBase.OnLoadSaveUpdate onUpdate;
            public ResourceBase.OnLoadSaveFailed onFailed;
        }

        /// <summary>
        /// list of queued projects
        /// </summary>
        private static Stack<QueuedProject> LoadingQueue = new System.Collections.Generic.Stack<QueuedProject>();

        /// <summary>
        /// Loads the resources for the project, overriding any currently stored project and data already held.
        /// </summary> 
        public static bool LoadProject(ProjectLoadMethod loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            // Stop the start of any further loads until current load has finished...
            if (Loading != null)
            {
                // While a project is loading, the request is stored and true is returned at once;
                // the real result arrives later through the callbacks. A Stack is used, so the
                // most recently queued load runs first.
                lock (LoadingQueue)
                {
                    LoadingQueue.Push(new QueuedProject(loadMethod, _path, _setActive, _onSuccess, _onUpdate, _onFailed));
                    return true;
                }
            }

            // Captured by FailProject so a failed load can be untracked even though the failure
            // callback receives a ResourceBase.
            GMProject contextualProject = null;

            System.DateTime startTime = System.DateTime.Now;
            void PrintLoadingDuration(string messageTitle)
            {
                System.DateTime currentTime = System.DateTime.Now;
                Log($"+++ {messageTitle}: {currentTime.Subtract(startTime).TotalMilliseconds}ms");
            }

            void ProcessProject(GMProject project)
            {

                contextualProject = project;

                // Allows us to have something to reference, since the async opp will take a variable amount of time...
                Loading = project;
                // Added directly rather than through AddProject, so reloading a project object
                // that is already tracked would add it twice.
                Projects.Add(project);
                AddProjectPath(project, _path);
            }

            void CompleteProject(GMProject project)
            {
                if (_setActive)
                    Current = project;

                _onSuccess?.Invoke(project);

                if (_setActive)
                {
                    
                    // The watcher is restarted inside the save callback so it only begins once
                    // this save has finished, and the save does not report itself as an outside
                    // change.
                    FileIO.RequestProjectSave(_success =>
                    {
                        //  restart project file watcher, as if we reloaded, this may not have happened due to startup/load lockouts in effect...

                        ProjectInfo.Current.Watcher.Enabled = EnableFileWatcher;
                        project.Watcher.StartWatching(project, FileIO.FolderName(_path));

                        project.Watcher.ProcessPendingResources();
                    });
                    
                }
                
                // Loading is cleared before the queue is checked; otherwise the queued load would
                // see a load in progress and queue itself again.
                Loading = null;

                StartNextQueuedLoad();
            }

            void StartNextQueuedLoad()
            {
                QueuedProject nextProject = null;
                lock (LoadingQueue)
                {
                    if (LoadingQueue.Count > 0)
                    {
                        nextProject = LoadingQueue.Pop();
                    }
                }

                if (nextProject != null)
                {
                    // Each finished load starts at most one queued load, so loads run one at a
                    // time.
                    LoadProject(nextProject.loadMethod, nextProject.path, nextProject.setActive, nextProject.onSuccess, nextProject.onUpdate, nextProject.onFailed);
                }
            }

            void FailProject(ResourceBase _project)
            {
                // Also clears Loading, so a failed load does not stop later loads from starting.
                RemoveProject(contextualProject);
                _onFailed?.Invoke(_project);
                StartNextQueuedLoad();
            }

            {
                startTime = System.DateTime.Now;
                GMProject current;
                current = ResourceBase.Deserialise<GMProject>(_path);

                // Synchronous deserialisation failure returns false without calling _onFailed.
                if (current == null)
                {
                    Loading = null;
                    return false;
                }

                ProcessProject(current);

                // Only the linking step runs on a worker thread, so the success and failure
                // callbacks and any queued load all run off the caller's thread.
                Task.Run(() =>
                {
                    current.Load(_path, project =>
                    {
                        PrintLoadingDuration("ORIGINAL SERIALISATION SUCCESSFUL LOAD AND LINK TIME");
                        // Everything is marked dirty so the save requested below writes every
                        // asset back in its current format.
                        contextualProject.SetDirtyOnEverything();
                        CompleteProject(current);

                        //  resave changed assets after deserialisation
                        FileIO.RequestProjectSave(null);
                    },
                        _onUpdate,
                        FailProject
                        );
                });
            }


            return true;

        }

        internal static void RemoveProject(GMProject _project)
        {
            ProjectInfo.Loading = null;
            if (_project != null)
            {
                ProjectInfo.Projects.Remove(_project);
                ProjectInfo.RemoveProjectPath(_project);
            }
        }

        internal static void Log(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Finds the resource with the given name.
        /// 
        /// Warning: It is possible for multiple resources to all use the same name.
        /// Where this is the case is depends on whether the resource is hidden or global, the result
        /// may vary.
        /// </summary>
        /// <param name="_name"></param>
        /// <returns></returns>
        public static ResourceBase FindResource(string _name, string _path)
        {
            // During a load, lookups go to the project being loaded rather than the active one, so
            // references resolve inside the project that is being linked.
            GMProject target = Loading ?? Current;

            if (target == null)
                return null; // Tis possible that no projects are currently loaded

            return target.FindResource(_name, _path);
        }

        internal static void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
        {
            GMProject target = ProjectInfo.Loading ?? ProjectInfo.Current;
            if (target == null)
                return; // Tis possible that no projects are currently loaded
            target.AddIdReferenceLink(_source, _name, _path);
        }

        internal static void AddIdReferenceRedirect(string _oldKey, string _newKey)
        {
            GMProject target = ProjectInfo.Loading ?? ProjectInfo.Current;
            if (target == null)
                return; // Tis possible that no projects are currently loaded
            target.AddIdReferenceRedirect(_oldKey, _newKey);
        }

        /// <summary>
        /// Reads the contents of the file, and determines if the format is
        /// supported or not.
        /// </summary>
        /// <param name="_path"></param>
        /// <returns>An integer indicating which system was used to generate
        /// the project file. If 1, the project file is a version 1.
        /// If 2, the project file is a version 2.</returns>
        public static int CheckProjectFormat(string _path)
        {
            // Any file that cannot be read as a dictionary or has no "resourceVersion" key counts
            // as version 1.
            Dictionary<string, object> json = ResourceBase.DeserialiseToDictionary(_path);

            if (json != null)
            {
                if (json.ContainsKey("resourceVersion"))
                {
                    // This is a v2 project file
                    return 2;
                }
            }

            return 1;
        }

        /// <summary>
        /// Gets the default script type for adding new scripts
        /// </summary>
        public static eDefaultScriptType NewScriptType
        {
            get
            {
                if (Current != null)
                {
                    // A project's own script type overrides the global default unless it is
                    // undefined.
                    if (Current.defaultScriptType != eDefaultScriptType.UndefinedType)
                        return Current.defaultScriptType;
                }
                return mNewScriptType;
            }


            set
            {
                // Undefined is rejected, so the fallback value can never become undefined.
                if (value != eDefaultScriptType.UndefinedType)
                {
                    mNewScriptType = value;
                }
            }
        }

        public static bool isDnD
        {
            get => NewScriptType == eDefaultScriptType.GMLVisual;
        }

    }
}
