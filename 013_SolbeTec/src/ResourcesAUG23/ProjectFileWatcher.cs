/*
 * Keeps a map from resource folders to resources and turns file watcher notifications into refresh
 * flags on those resources. Change and delete callbacks map a file to the resource owning its
 * first two path segments and queue the file in UpdatedRefs or DeletedRefs. Tick later moves those
 * queues into each resource's modifiedFiles and sets needsRefresh or hasDisappearedFromDisk.
 * Resources added while a project loads wait in PendingResources until ProcessPendingResources
 * runs. Ignored resources drop their notifications until an unignore timer fires, and since these
 * timers elapse on thread-pool threads, each shared collection is locked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace SolbeTec.ResourcesAUG23
{
    public class ProjectFileWatcher
    {
        //stores the resource directories which we are able to load files for

        private readonly Dictionary<string, ResourceBase> ResourceFolders = new Dictionary<string, ResourceBase>(System.StringComparer.OrdinalIgnoreCase);

        private readonly List<ResourceBase> PendingResources = new List<ResourceBase>();

        public List<string> GetWatchedPaths() {
            lock (ResourceFolders) {
                // Returns a copy, so callers can iterate while callbacks change the map.
                return ResourceFolders.Keys.ToList();
            }
        }

        private readonly Dictionary<ResourceBase, List<string>> UpdatedRefs = new Dictionary<ResourceBase, List<string>>();
        private readonly Dictionary<ResourceBase, List<string>> DeletedRefs = new Dictionary<ResourceBase, List<string>>();

        private readonly List<ResourceBase> IgnoredResources = new List<ResourceBase>();
        public List<ResourceBase> GetIgnoredResources() {
            lock (IgnoredResources) {
                // Returns the live list, not a copy; the lock is held only while the reference is
                // taken.
                return IgnoredResources;
            }
        }

        /// <summary>
        /// Holds one timer for each resource that is waiting to be unignored.
        /// </summary>
        private readonly Dictionary<ResourceBase, Timer> PendingUnignore = new Dictionary<ResourceBase, Timer>();
        /// <summary>
        /// Delay before an unignore takes effect; it is applied when a timer is created or reset,
        /// not to timers already running.
        /// </summary>
        public int IgnoreToleranceMs = 2000;

        private readonly FileWatcher watcher = new FileWatcher();

        private string ProjectPath;
        private GMProject Project;

        private readonly bool ExtraDebug;

        private static ILostFilesHandler lostFilesHandler;

        private bool m_bEnabled;
        /// <summary>
        /// StartWatching does nothing while disabled, so Enabled must be true before the first
        /// start. Re-enabling restarts on the last project StartWatching stored, using the folder
        /// of its project path, then registers resources queued during loading. Disabling stops the
        /// watcher but keeps Project.
        /// </summary>
        public bool Enabled {
            get { return m_bEnabled; }
            set {
                if (value != m_bEnabled) {
                    m_bEnabled = value;
                    if (m_bEnabled) {
                        if (Project != null) {
                            string path = FileIO.FolderName(ProjectInfo.GetProjectPath(Project));
                            StartWatching(Project, path);
                            ProcessPendingResources();
                        }
                    } else {
                        StopWatching();
                    }
                }
            }
        }
        public static void Initialise(ILostFilesHandler _lostFilesHandler)
        {
            lostFilesHandler = _lostFilesHandler;
        }

        public void StartWatching(GMProject _project, string _path)
        {
            // A non-null ProjectPath means watching is already active; StopWatching clears it so a
            // later start can run.
            if (ProjectPath != null) {
                return;
            }

            if (!Enabled) {
                return;
            }

            System.Console.WriteLine("ProjectFileWatcher:StartWatching:" + _path);

            ProjectPath = _path;
            Project = _project;
            lock (ResourceFolders) {
                ResourceFolders.Clear();
            }

            lock (UpdatedRefs) {
                UpdatedRefs.Clear();
            }

            lock (DeletedRefs) {
                DeletedRefs.Clear();
            }

            // The project itself is registered first, then its resources, then its options;
            // because registration is first-wins, an earlier entry keeps a shared folder key.
            AddResource(Project);
            foreach (ResourceBase _baseRes in _project.GetProjectResources()) {
                AddResource(_baseRes);
            }

            foreach (GMOptionsBase _opt in _project.Options) {
                AddResource(_opt);
            }

            // Handlers are attached here and detached in StopWatching, so start/stop cycles don't
            // attach them twice.
            watcher.OnFileModified += ResourceFileUpdated;
            watcher.OnFileDeleted += ResourceFileDeleted;
            watcher.OnFileError += OnDataFileError;
            watcher.Start(_path);
        }

        public void StopWatching()
        {
            System.Console.WriteLine("ProjectFileWatcher:StopWatching:" + ProjectPath);

            watcher.OnFileModified -= ResourceFileUpdated;
            watcher.OnFileDeleted -= ResourceFileDeleted;
            watcher.OnFileError -= OnDataFileError;
            watcher.Stop();

            ProjectPath = null;

            lock (ResourceFolders) {
                ResourceFolders.Clear();
            }

            lock (UpdatedRefs) {
                UpdatedRefs.Clear();
            }

            lock (DeletedRefs) {
                DeletedRefs.Clear();
            }
        }

        public void DeleteResource(ResourceBase _res) {
            string _resDir = _res.GetDirectory();
            string _resFile = FileIO.ResourceReferencePath(_resDir);
            ResourceBase _storedRes = null;
            lock (ResourceFolders) {
                if (ResourceFolders.TryGetValue(_resFile, out _storedRes)) {
                    // Removes the entry only if it still belongs to this same object, so a
                    // different resource registered at that path stays.
                    if (_res == _storedRes) {
                        ResourceFolders.Remove(_resFile);
                    }
                }
            }
        }

        public void AddResource(ResourceBase _res)
        {
            // While ProjectInfo.IsLoading is set, resources are only queued (nulls are dropped)
            // and get registered later by ProcessPendingResources.
            if (ProjectInfo.IsLoading) {
                lock (PendingResources) {
                    if (_res != null) {
                        PendingResources.Add(_res);
                    }
                }
            } else {
                string _resDir = _res.GetDirectory();
                string _resFile = FileIO.ResourceReferencePath(_resDir);
                lock (ResourceFolders) {
                    if (!ResourceFolders.ContainsKey(_resFile)) {
                        ResourceFolders.Add(_resFile, _res);
                    }
                }
            }
        }

        public void IgnoreResource(ResourceBase _res)
        {
            lock (IgnoredResources) {
                if (!IgnoredResources.Contains(_res)) {
                    if (ExtraDebug) {
                        MessageIO.ShowDebugInfo($"FileWatcher: Ignoring Resource '{_res.name}'");
                    }
                    IgnoredResources.Add(_res);
                }
            }

            lock (PendingUnignore) {
                // If an unignore timer is already running, setting Interval restarts its
                // countdown; for example, an unignore at 0 ms followed by a re-ignore at 1500 ms
                // moves the unignore from about 2000 ms to about 3500 ms.
                if (PendingUnignore.ContainsKey(_res)) {
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        public void UnignoreResource(ResourceBase _res)
        {
            lock (PendingUnignore) {
                if (!PendingUnignore.ContainsKey(_res)) {
                    Timer _timer = new Timer(IgnoreToleranceMs);
                    // Runs once: the handler removes the resource from both collections, then
                    // stops and disposes its own timer.
                    _timer.Elapsed += (object _sender, ElapsedEventArgs _e) => {
                        Timer _timer_sender = _sender as Timer;
                        RemovePendingUnignore(_res);
                        _timer_sender.Stop();
                        _timer_sender.Dispose();
                    };
                    _timer.Start();
                    PendingUnignore.Add(_res, _timer);
                } else {
                    // A repeat call while a timer is pending restarts its countdown instead of
                    // adding a second timer.
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        public void ClearAllIgnoredResources()
        {
            lock (PendingUnignore) {
                // Pending timers are only dropped from the map, not stopped, so each still fires
                // once and removes its resource again.
                PendingUnignore.Clear();
            }

            lock (IgnoredResources) {
                IgnoredResources.Clear();
            }
        }

        private void RemovePendingUnignore(ResourceBase _res)
        {
            lock (PendingUnignore) {
                PendingUnignore.Remove(_res);
            }

            if (ExtraDebug) {
                MessageIO.ShowDebugInfo($"FileWatcher: Unignoring Resource '{_res.name}'");
            }

            lock (IgnoredResources) {
                IgnoredResources.Remove(_res);
            }
        }

        public void ResourceFileUpdated(string _file)
        {
            if (!Enabled) {
                return;
            }

            if (Project?.isSaving == true) {
                return;
            }

            // Paths that are not existing files, such as directories, are skipped.
            if (!FileIO.CheckFileExists(_file)) {
                // We're probably looking at a directory rather than a file; in this case stop listening.
                return;
            }

            // Makes the path project-relative with forward slashes. With ProjectPath 'C:\proj',
            // 'C:\proj\objects\obj_a\Create_0.gml' becomes 'objects/obj_a/Create_0.gml', whose
            // first two segments 'objects' and 'obj_a' build the lookup key.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');

            var _fileParts = _file.Split('/');

            // Fallback key built from the file's folder, used when the relative path has fewer
            // than two segments.
            string _resFile = FileIO.ResourceReferencePath(FileIO.FolderName(_file));

            if (2 <= _fileParts.Length) {
                _resFile = FileIO.ResourceReferencePath(FileIO.PathCombine(_fileParts[0], _fileParts[1]));
            }

            lock (ResourceFolders) {
                if (ResourceFolders.TryGetValue(_resFile, out ResourceBase _modifiedRes)) {
                    lock (UpdatedRefs) {
                        // A fresh list is stored only if a file ends up in it, so ignored
                        // resources leave no empty entry.
                        if (!UpdatedRefs.TryGetValue(_modifiedRes, out List<string> _modifiedFiles)) {
                            _modifiedFiles = new List<string>();
                        }

                        lock (IgnoredResources) {
                            // Changes to ignored resources are dropped, not deferred until the
                            // unignore.
                            if (!IgnoredResources.Contains(_modifiedRes)) {
                                MessageIO.ShowDebugInfo($"FileWatcher: Modified '{_file}' as part of Resource '{_modifiedRes.name}'");
                                _modifiedFiles.Add(_file);
                            }
                        }

                        if (0 < _modifiedFiles.Count) {
                            UpdatedRefs[_modifiedRes] = _modifiedFiles;
                        }
                    }
                }
            }
        }

        public void ResourceFileDeleted(string _file)
        {
            if (!Enabled) {
                return;
            }

            if (Project?.isSaving == true) {
                return;
            }

            // Same mapping as in ResourceFileUpdated, but without the existence check, since the
            // file is gone.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');

            var _fileParts = _file.Split('/');

            string _resFile = FileIO.ResourceReferencePath(FileIO.FolderName(_file));

            if (2 <= _fileParts.Length) {
                _resFile = FileIO.ResourceReferencePath(FileIO.PathCombine(_fileParts[0], _fileParts[1]));
            }

            lock (ResourceFolders) {
                if (ResourceFolders.TryGetValue(_resFile, out ResourceBase _deletedRes)) {
                    lock (DeletedRefs) {
                        if (!DeletedRefs.TryGetValue(_deletedRes, out List<string> _deletedFiles)) {
                            _deletedFiles = new List<string>();
                        }

                        lock (IgnoredResources) {
                            if (!IgnoredResources.Contains(_deletedRes)) {
                                MessageIO.ShowDebugInfo($"FileWatcher: Deleted '{_file}' as part of Resource '{_deletedRes.name}'");
                                _deletedFiles.Add(_file);
                            }
                        }

                        if (0 < _deletedFiles.Count) {
                            DeletedRefs[_deletedRes] = _deletedFiles;
                        }
                    }
                }
            }
        }

        private void OnDataFileError(string _message)
        {
            // The message is not passed on; the handler receives the project path, and nothing
            // happens before Initialise sets a handler.
            lostFilesHandler?.OnDataFileError(ProjectPath);
        }

        public void ProcessPendingResources()
        {
            // Registers every queued resource with first-wins keys, then empties the queue.
            foreach(ResourceBase _res in PendingResources) {
                string _resDir = _res.GetDirectory();
                string _resFile = FileIO.ResourceReferencePath(_resDir);
                lock (ResourceFolders) {
                    if (!ResourceFolders.ContainsKey(_resFile)) {
                        ResourceFolders.Add(_resFile, _res);
                    }
                }
            }
            PendingResources.Clear();
        }

        public void Tick()
        {
            // The underlying watcher ticks even while disabled or saving; only the queue handling
            // below is skipped.
            watcher.Tick();

            if (!Enabled) {
                return;
            }

            if (Project?.isSaving == true) {
                return;
            }

            lock (UpdatedRefs) {
                // When the ProjectInfo.Current resource itself has changed, every other queued
                // update and all deletions are discarded, leaving only its own entry.
                if (UpdatedRefs.ContainsKey(ProjectInfo.Current)) {
                    List<string> modifiedFiles = UpdatedRefs[ProjectInfo.Current];
                    UpdatedRefs.Clear();
                    UpdatedRefs.Add(ProjectInfo.Current, modifiedFiles);
                    lock (DeletedRefs) {
                        DeletedRefs.Clear();
                    }
                }
            }

            // Apply modified files set so resources get refresh

            lock (UpdatedRefs) {
                if (0 < UpdatedRefs.Count) {
                    foreach (var _kvp in UpdatedRefs.ToList()) {
                        // Files are merged into what the resource already lists, and Union already
                        // removes duplicates; ToList makes the loop iterate over a snapshot.
                        _kvp.Key.modifiedFiles = _kvp.Key.modifiedFiles.Union(_kvp.Value).Distinct().ToList();
                        _kvp.Key.needsRefresh = true;
                    }

                    UpdatedRefs.Clear();
                }
            }

            lock (DeletedRefs) {
                if (0 < DeletedRefs.Count) {
                    foreach (var _kvp in DeletedRefs.ToList()) {
                        _kvp.Key.modifiedFiles = _kvp.Key.modifiedFiles.Union(_kvp.Value).Distinct().ToList();
                        // Deleted files also go into modifiedFiles, alongside the
                        // hasDisappearedFromDisk flag.
                        _kvp.Key.hasDisappearedFromDisk = true;
                    }

                    DeletedRefs.Clear();
                }
            }
        }
    }
}
