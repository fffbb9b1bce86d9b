/*
 * Keeps the static registry of open projects, their file paths, the current project and the
 * project being loaded. LoadProject deserialises a project file on the calling thread, registers
 * it as Loading, then finishes the load on a thread-pool task. Success or failure clears Loading
 * and replays the next queued request. While a load is in progress, further LoadProject calls are
 * queued instead of run. Resource lookups and id links go to the loading project first and to
 * Current otherwise, so references resolve while a project is still loading.
 */
using SolbeTec.ResourcesNOV23;
using ProjectToolLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolbeTec.ResourcesNOV23;

public static class ProjectInfo
{
    public static SerialiseVersion ImportProjectVersion;

    static List<GMProject> Projects = new List<GMProject>();
    public static GMProject Current = null;

    /// <summary>
    /// Setting Loading also sets IsLoading, so the two stay in step unless IsLoading is assigned
    /// directly.
    /// </summary>
    private static GMProject mLoading = null;
    public static GMProject Loading { get { return mLoading; }
        set { mLoading = value; IsLoading = value != null; } }
    public static bool IsLoading { get; set; }

    public static bool UsingGMSCSerialiser = false;

    public static bool Converting = false;
    public static bool Exporting = false;

    public static bool ImportLoad = false;
    public static bool Importing = false;

    /// <summary>
    /// Maps each registered project to the path it was loaded from; CloseProject and RemoveProject
    /// drop the entry together with the project.
    /// </summary>
    static Dictionary<GMProject, string> ProjectPaths = new Dictionary<GMProject, string>();
    /// <summary>
    /// A null project gives an empty string, while a project with no stored path gives null, so
    /// callers can tell the two cases apart.
    /// </summary>
    public static string GetProjectPath(GMProject _project)
    {
        string result = string.Empty;
        if (_project == null)
            return result;
        if (!ProjectPaths.TryGetValue(_project, out result))
            return null;
        return result;
    }
    public static void AddProjectPath(GMProject _project, string _path)
    {
        ProjectPaths[_project] = _path;

    }
    public static void RemoveProjectPath(GMProject _project)
    {
        ProjectPaths.Remove(_project);
    }
    /// <summary>
    /// Builds the new path from the folder of the stored path, _newName and .yyp, so a project
    /// renamed to Game ends up at Game.yyp in the same folder; nothing is stored if the project had
    /// no entry.
    /// </summary>
    public static void RenameProjectPath(GMProject _project, string _newName)
    {
        string folder = FileIO.FolderName(GetProjectPath(_project));
        string newPath = FileIO.PathCombine(folder, _newName + ".yyp");
        if (ProjectPaths.Remove(_project))
        {
            AddProjectPath(_project, newPath);
        }
    }
    /// <summary>
    /// Unlike AddProjectPath, this only replaces an existing entry and never adds one.
    /// </summary>
    public static void ChangeProjectPath(GMProject _project, string _newPath)
    {
        if (ProjectPaths.ContainsKey(_project))
            ProjectPaths[_project] = _newPath;
    }

    public static void AddProject(GMProject _project)
    {
        if (Projects.Contains(_project))
            return;

        Projects.Add(_project);
    }

    /// <summary>
    /// Projects not in Projects are ignored, and Current stays unchanged.
    /// </summary>
    public static void SetProjectAsCurrent(GMProject _project)
    {
        if (Projects.Contains(_project))
            Current = _project;
    }

    /// <summary>
    /// Returns true only if the project was registered; Loading and Current are left as they are.
    /// </summary>
    public static bool CloseProject(GMProject _project)
    {
        if (Projects.Remove(_project))
        {
            ProjectPaths.Remove(_project);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs when a load fails. It clears Loading even for a null project, so the next queued load
    /// is free to start.
    /// </summary>
    internal static void RemoveProject(GMProject _project)
    {
        Loading = null;
        if (_project != null)
        {
            Projects.Remove(_project);
            RemoveProjectPath(_project);
        }
    }

    internal static void LogMessage(string message)
    {
        Console.WriteLine(message);
    }

    public static bool EnableFileWatcher { get; set; } = true;
    /// <summary>
    /// Does nothing when there is no current project or it has no watcher; passing true disables
    /// watching.
    /// </summary>
    public static void PauseFileWatcher(bool _paused)
    {
        if(Current != null && Current.Watcher != null)
            Current.Watcher.Enabled = !_paused;
    }

    public enum ProjectLoadMethod
    {
        UseNewLoaderWithFallbackToOriginal,
        UseOriginalLoaderOnly,
        UseNewLoaderOnly,
    }

    /// <summary>
    /// Holds the arguments of a LoadProject call made while another load was running, so the call
    /// can be replayed later.
    /// </summary>
    class QueuedProject
    {
        public ProjectLoadMethod loadMethod;
        public string path;
        public bool setActive;
        public ResourceBase.OnLoadSaveSuccess onSuccess;
        public ResourceBase.OnLoadSaveUpdate onUpdate;
        public ResourceBase.OnLoadSaveFailed onFailed;

        public QueuedProject(ProjectLoadMethod _loadMethod, string _path, bool _setActive,
            ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate,
            ResourceBase.OnLoadSaveFailed _onFailed)
        {
            loadMethod = _loadMethod;
            path = _path;
            setActive = _setActive;
            onSuccess = _onSuccess;
            onUpdate = _onUpdate;
            onFailed = _onFailed;
        }
    }

    /// <summary>
    /// This is a stack, so queued loads run newest first: if A is loading and B then C are queued,
    /// C starts after A finishes and B after C.
    /// </summary>
    static Stack<QueuedProject> LoadingQueue = new Stack<QueuedProject>();
    public static bool LoadProject(string _path, bool _setActive,
        ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate,
        ResourceBase.OnLoadSaveFailed _onFailed)
    {
        return LoadProject(ProjectLoadMethod.UseNewLoaderWithFallbackToOriginal, _path, _setActive, _onSuccess, _onUpdate, _onFailed);
    }

    // Longer term, we'll probably want to be able to support multiple projects being loaded in at different times. This is already supported, but you
    // should check that the project paths continue to work as expected
    public static bool LoadProject(
        ProjectLoadMethod loadMethod,
        string _path, bool _setActive,
        ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate,
        ResourceBase.OnLoadSaveFailed _onFailed)
    {
        // Protect against double loading (should be implicitly handled somewhere else but there can be races
        // due to the Deserialise() call below
        //
        // Side note: if we do double load, we'll see duplicate expansion of sprite groups in the sprite list
        if(Loading != null)
        {
            // The lock covers these pushes and the pops in LoadNextQueued, which can run on the
            // load task's thread.
            lock(LoadingQueue)
            {
                LoadingQueue.Push(new QueuedProject(loadMethod, _path, _setActive, _onSuccess, _onUpdate, _onFailed));
            }
            // Here true means the request was queued, not that the project was loaded.
            return true;
        }

        GMProject contextualProject = null;

        DateTime startTime = DateTime.Now;
        // Logs the milliseconds elapsed since this LoadProject call began, e.g. 1500 when the load
        // finishes 1.5 seconds after startTime.
        void TimePoint(string messageTitle)
        {
            DateTime t = DateTime.Now;
            LogMessage($"+++ {messageTitle}: {t.Subtract(startTime).TotalMilliseconds}ms");
        }


        // lambdas
        void OnProjectCreateSuccess(GMProject project)
        {
            // The project is registered before its load finishes, so FindResource and id-link
            // calls made during loading resolve against it.
            contextualProject = project;
            Loading = project;
            Projects.Add(project);
            AddProjectPath(project, _path);
        }

        void OnProjectLoadSuccess(GMProject project)
        {
            if (_setActive)
                Current = project;

            _onSuccess?.Invoke(project);

            if (_setActive)
            {
                // For the active project, watching starts only when the requested save calls back,
                // using the folder of the loaded path.
                FileIO.RequestProjectSave(delegate (bool _success)
                {
                    Current.Watcher.Enabled = EnableFileWatcher;
                    project.Watcher.StartWatching(project, FileIO.FolderName(_path));
                    project.Watcher.ProcessPendingResources();
                });
            }

            // Next load, if queued
            Loading = null;
            // Loading must be cleared first; otherwise the replayed LoadProject would see a load
            // in progress and push itself back onto the queue.
            LoadNextQueued();
        }

        void LoadNextQueued()
        {
            QueuedProject queued = null;
            lock (LoadingQueue)
            {
                if (LoadingQueue.Count > 0)
                    queued = LoadingQueue.Pop();
            }

            if (queued != null)
            {
                // If the replayed call fails at deserialisation, it returns false without popping
                // again, so any remaining queued requests wait for the next load to complete.
                LoadProject(queued.loadMethod, queued.path, queued.setActive, queued.onSuccess, queued.onUpdate, queued.onFailed);
            }
        }

        void BailProjectLoad(ResourceBase _project)
        {
            // Drops the partly loaded project and its path before reporting failure, then moves on
            // to the queue.
            RemoveProject(contextualProject);
            _onFailed?.Invoke(_project);

            // Next load, if queued
            LoadNextQueued();
        }

        // Deserialisation runs synchronously on the caller's thread; only Load below runs on a
        // task.
        GMProject current_original2 = ResourceBase.Deserialise<GMProject>(_path);
        if (current_original2 == null)
        {
            // After a deserialisation failure nothing is registered; Loading is cleared and no
            // queued load is started.
            Loading = null; // stop loading flag with above if
            return false;
        }

        OnProjectCreateSuccess(current_original2);

        // The callbacks run on the thread-pool task, and LoadProject returns before the project is
        // ready.
        Task.Run(() => current_original2.Load(_path,
            delegate (ResourceBase _project)
            {
                TimePoint("ORIGINAL SERIALISATION SUCCESSFUL LOAD AND LINK TIME");

                // Potential List Slowdown is here
                contextualProject.SetDirtyOnEverything();
                // Every resource is marked dirty before the success handler runs, and afterwards a
                // second save is requested with no callback.
                OnProjectLoadSuccess(current_original2);

                FileIO.RequestProjectSave(null);
            },
            _onUpdate,
            BailProjectLoad));

        return true;
    }

    public static ResourceBase FindResource(string _name, string _path)
    {
        // A load in progress takes precedence over Current; with neither, the lookup returns null.
        GMProject project = Loading ?? Current;
        if (project == null)
            return null;

        return project.FindResource(_name, _path);
    }
    internal static void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
    {
        GMProject project = Loading ?? Current;
        if (project == null)
            return;

        project.AddIdReferenceLink(_source, _name, _path);
    }
    internal static void AddIdReferenceRedirect(string _oldKey, string _newKey)
    {
        GMProject project = Loading ?? Current;
        if (project == null)
            return;

        project.AddIdReferenceRedirect(_oldKey, _newKey);
    }

    /// <summary>
    /// Deserialises the project file and makes a judgement on whether this is a base (non GMSC, based on the absence of 'resourceVersion' tag) or Studio 2
    /// project, allowing the caller to take appropriate action
    /// </summary>
    /// <param name="_path"></param>
    /// <returns>1 for base, 2 for Studio 2</returns>
    public static int CheckProjectFormat(string _path)
    {
        // A null map counts as format 1, and only a top-level resourceVersion key gives 2.
        Dictionary<string, object> map = ResourceBase.DeserialiseToDictionary(_path);
        if (map != null && map.ContainsKey("resourceVersion"))
            return 2;
        return 1;
    }

    private static eDefaultScriptType mNewScriptType = eDefaultScriptType.GML;
    /// <summary>
    /// The current project's defaultScriptType wins unless it is UNKNOWN; otherwise the stored
    /// value, GML at start, is returned. The setter ignores UNKNOWN, so the stored value never
    /// becomes UNKNOWN.
    /// </summary>
    public static eDefaultScriptType NewScriptType
    {
        get
        {
            if (Current != null && Current.defaultScriptType != eDefaultScriptType.UNKNOWN)
                return Current.defaultScriptType;
            return mNewScriptType;
        }
        set
        {
            if (value != eDefaultScriptType.UNKNOWN)
                mNewScriptType = value;
        }
    }
    public static bool isDnD { get { return NewScriptType == eDefaultScriptType.GMLVisual; } }
}
