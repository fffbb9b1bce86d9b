/*
 * Maps file-system change notifications for a project folder onto the resources that own the
 * changed files, and flags those resources for refresh or as gone from disk. Resources are
 * registered by directory in ResourceFolders. Each FileWatcher event is reduced to a path of at
 * most two segments, looked up there, and buffered in UpdatedRefs or DeletedRefs. Tick, called
 * repeatedly, pumps the watcher and applies the buffers to the resources. Events for ignored
 * resources are dropped, and registration is deferred while a project loads, then replayed by
 * ProcessPendingResources.
 */
using System.Runtime.CompilerServices;
using System.Timers;
using ProjectToolLib.MacOS;

namespace SolbeTec.ResourcesLTS22
{
    public class ProjectFileWatcher
    {
        /// <summary>
        /// Keyed by the resource's reference path, ignoring case; the first resource registered for
        /// a path keeps it.
        /// </summary>
        private readonly Dictionary<string, ResourceBase> ResourceFolders = new Dictionary<string, ResourceBase>(StringComparer.OrdinalIgnoreCase);
        private string ProjectPath;
        private GMProject Project;
        /// <summary>
        /// Resources added while a project is loading, registered later by ProcessPendingResources.
        /// </summary>
        private readonly List<ResourceBase> PendingResources = new List<ResourceBase>();
        /// <summary>
        /// Paths relative to the project folder, buffered per resource between the event callbacks
        /// and Tick; DeletedRefs does the same for deletions.
        /// </summary>
        private readonly Dictionary<ResourceBase, List<string>> UpdatedRefs = new Dictionary<ResourceBase, List<string>>();
        private readonly Dictionary<ResourceBase, List<string>> DeletedRefs = new Dictionary<ResourceBase, List<string>>();
        private readonly List<ResourceBase> IgnoredResources = new List<ResourceBase>();
        /// <summary>
        /// One timer per resource waiting to leave IgnoredResources; when it fires, it removes both
        /// its own entry and the ignore.
        /// </summary>
        private readonly Dictionary<ResourceBase, System.Timers.Timer> PendingUnignore = new Dictionary<ResourceBase, System.Timers.Timer>();

        private readonly FileWatcher watcher = new FileWatcher();

        public List<string> GetWatchedPaths()
        {
            lock (ResourceFolders)
            {
                return ResourceFolders.Keys.ToList();
            }
        }

        public List<ResourceBase> GetIgnoredResources()
        {
            lock (IgnoredResources)
            {
                return IgnoredResources;
            }
        }

        /// <summary>
        /// Delay in milliseconds before an unignored resource is watched again; a further Ignore or
        /// Unignore call restarts the wait from this value.
        /// </summary>
        public int IgnoreToleranceMs = 2000;
        private readonly bool ExtraDebug = false;

        private static ILostFilesHandler lostFilesHandler;

        public static void Initialise(ILostFilesHandler _lostFilesHandler)
        {
            lostFilesHandler = _lostFilesHandler;
        }

        private bool m_bEnabled;
        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                // m_bEnabled is set before StartWatching because StartWatching returns early while
                // Enabled is false. Project survives StopWatching, so re-enabling restarts on the
                // same project's folder and registers anything queued in the meantime.
                if (value != m_bEnabled)
                {
                    m_bEnabled = value;
                    if (m_bEnabled)
                    {
                        if (Project != null)
                        {
                            string projectfolder = FileIO.FolderName(ProjectInfo.GetProjectPath(Project));
                            StartWatching(Project, projectfolder);
                            ProcessPendingResources();
                        }
                    }
                    else
                    {
                        StopWatching();
                    }
                }
            }
        }

        public void StartWatching(GMProject _project, string _path)
        {
            // ProjectPath doubles as the is-watching flag; StopWatching resets it to null.
            if (ProjectPath != null)
            {
                // we are already watching, no need to do anything
                return;
            }

            if (!Enabled)
            {
                return;
            }

            Console.WriteLine("ProjectFileWatcher:StartWatching:" + _path);
            ProjectPath = _path;
            Project = _project;
            lock (ResourceFolders)
                ResourceFolders.Clear();
            lock (UpdatedRefs)
                UpdatedRefs.Clear();
            lock (DeletedRefs)
                DeletedRefs.Clear();

            // The project itself, each of its resources unsorted, and each options object are
            // registered, so files in any of their folders map to an owner.
            AddResource(Project);
            IList<ResourceBase> resources = _project.GetProjectResources(ContainerSorting.None);
            foreach (ResourceBase res in resources)
            {
                AddResource(res);
            }
            foreach (GMOptionsBase options in _project.Options)
            {
                AddResource(options);
            }

            watcher.OnFileModified += new FileWatcher.FileModifiedDelegate(ResourceFileUpdated);
            watcher.OnFileDeleted += new FileWatcher.FileDeletedDelegate(ResourceFileDeleted);
            watcher.OnFileError += OnDataFileError;
            watcher.Start(_path);
        }

        public void StopWatching()
        {
            Console.WriteLine("ProjectFileWatcher:StopWatching:" + ProjectPath);
            // A delegate built from the same method and target compares equal, so these removals
            // undo the subscriptions made in StartWatching.
            watcher.OnFileModified -= new FileWatcher.FileModifiedDelegate(ResourceFileUpdated);
            watcher.OnFileDeleted -= new FileWatcher.FileDeletedDelegate(ResourceFileDeleted);
            watcher.OnFileError -= OnDataFileError;
            watcher.Stop();
            ProjectPath = null;
            lock (ResourceFolders)
                ResourceFolders.Clear();
            lock (UpdatedRefs)
                UpdatedRefs.Clear();
            lock (DeletedRefs)
                DeletedRefs.Clear();
        }

        /// <summary>
        /// Drops the path mapping only when it still points at this resource, so another resource
        /// registered under the same path is kept.
        /// </summary>
        public void DeleteResource(ResourceBase _res)
        {
            string path = FileIO.ResourceReferencePath(_res.GetDirectory());
            ResourceBase res = null;
            lock (ResourceFolders)
                if (ResourceFolders.TryGetValue(path, out res))
                    if (_res == res)
                        ResourceFolders.Remove(path);
        }

        public void AddResource(ResourceBase _res)
        {
            // While a project loads, the resource is only queued, and a null one is skipped;
            // ProcessPendingResources registers the queue later.
            if (ProjectInfo.Loading != null)
            {
                // wait for the project to be fully loaded before we start watching any resources
                lock (PendingResources)
                    if (_res != null)
                        PendingResources.Add(_res);
            }
            else
            {
                string path = FileIO.ResourceReferencePath(_res.GetDirectory());

                lock (ResourceFolders)
                    if (!ResourceFolders.ContainsKey(path))
                        ResourceFolders.Add(path, _res);
            }
        }

        public void IgnoreResource(ResourceBase _res)
        {
            lock (IgnoredResources)
                if (!IgnoredResources.Contains(_res))
                {
					if (ExtraDebug)
						MessageIO.ShowDebugInfo("FileWatcher: Ignoring Resource '" + _res.name + "'");
					IgnoredResources.Add(_res);
                }
            
            // If an unignore timer is already running, setting its Interval restarts the
            // countdown, so the resource stays ignored for another full IgnoreToleranceMs.
            lock (PendingUnignore)
                if (PendingUnignore.ContainsKey(_res))
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
        }

        public void UnignoreResource(ResourceBase _res)
        {
            // Only one timer exists per resource; a repeat call restarts that timer's countdown
            // instead of adding another.
            lock (PendingUnignore)
                if (!PendingUnignore.ContainsKey(_res))
                {
                    // A System.Timers.Timer repeats by default, so the handler stops and disposes
                    // it after its first expiry.
                    System.Timers.Timer new_t = new System.Timers.Timer(IgnoreToleranceMs);
                    new_t.Elapsed += (_sender, _e) =>
                    {
                        System.Timers.Timer t = _sender as System.Timers.Timer;
                        RemovePendingUnignore(_res);
                        t.Stop();
                        t.Dispose();
                    };
                    new_t.Start();
                    PendingUnignore.Add(_res, new_t);
                }
                else
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
        }

        public void ClearAllIgnoredResources()
        {
            lock (PendingUnignore)
                PendingUnignore.Clear();
            lock (IgnoredResources)
                IgnoredResources.Clear();
        }

        private void RemovePendingUnignore(ResourceBase _res)
        {
            lock (PendingUnignore)
                PendingUnignore.Remove(_res);
            
			if (ExtraDebug)
				MessageIO.ShowDebugInfo("FileWatcher: Unignoring Resource '" + _res.name + "'");
			lock (IgnoredResources)
				IgnoredResources.Remove(_res);
        }

        public void ResourceFileUpdated(string _file)
        {
            if (!Enabled)
                return;

            // Events that arrive while the project is saving are dropped, not buffered.
            if (Project?.isSaving == true)
                return;

            // A file that no longer exists is not reported as modified here; deletions come
            // through ResourceFileDeleted.
            if (!FileIO.CheckFileExists(_file))
                return;

            // Example: with ProjectPath "C:\proj", "C:\proj\objects\obj_a\Create_0.gml" becomes
            // "objects/obj_a/Create_0.gml", and its first two segments, "objects/obj_a", give the
            // lookup path. A file directly in the project folder is looked up by its own folder
            // instead.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');
            string[] args = _file.Split('/');

            string path = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            if (2 <= args.Length)
                path = FileIO.ResourceReferencePath(FileIO.PathCombine(args[0], args[1]));
            lock (ResourceFolders)
                if (ResourceFolders.TryGetValue(path, out ResourceBase res))
                    lock (UpdatedRefs)
                    {
                        List<string> files;
                        if (!UpdatedRefs.TryGetValue(res, out files))
                            files = new List<string>();
                        // The file is recorded only when the owning resource is not ignored, and
                        // an empty list is never stored, so an ignored resource gets no entry.
                        lock (IgnoredResources)
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Modified '" + _file + "' as part of Resource '" + res.name + "'");
                                files.Add(_file);
                            }

                        if (0 < files.Count)
                            UpdatedRefs[res] = files;
                    }
        }

        public void ResourceFileDeleted(string _file)
        {
            if (!Enabled)
                return;

            if (Project?.isSaving == true)
                return;

            // Same path mapping as ResourceFileUpdated, but with no existence check since the file
            // is already gone.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');
            string[] args = _file.Split('/');

            string path = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            if (2 <= args.Length)
                path = FileIO.ResourceReferencePath(FileIO.PathCombine(args[0], args[1]));
            lock (ResourceFolders)
                if (ResourceFolders.TryGetValue(path, out ResourceBase res))
                    lock (DeletedRefs)
                    {
                        List<string> files;
                        if (!DeletedRefs.TryGetValue(res, out files))
                            files = new List<string>();
                        lock (IgnoredResources)
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Deleted '" + _file + "' as part of Resource '" + res.name + "'");
                                files.Add(_file);
                            }

                        if (0 < files.Count)
                            DeletedRefs[res] = files;
                    }
        }

        private void OnDataFileError(string _message)
        {
            if (lostFilesHandler != null)
            {
                // The handler receives only the project path, with null as the second argument;
                // the error message is not passed on.
                lostFilesHandler.OnDataFileError(ProjectPath, null);
            }
        }

        /// <summary>
        /// Called when watching is enabled; a path already registered keeps its first owner, and
        /// the queue is emptied afterwards.
        /// </summary>
        public void ProcessPendingResources()
        {
            foreach (ResourceBase res in PendingResources)
            {
                string path = FileIO.ResourceReferencePath(res.GetDirectory());
                lock (ResourceFolders)
                    if (!ResourceFolders.ContainsKey(path))
                        ResourceFolders.Add(path, res);
            }

            PendingResources.Clear();
        }

        public void Tick()
        {
            // The watcher is pumped even when disabled or saving; only applying the buffered
            // changes waits.
            watcher.Tick();

            if (!Enabled)
                return;

            if (Project?.isSaving == true)
                return;

            // When ProjectInfo.Current has buffered updates, every other buffered update and all
            // deletions are discarded, and only its own files are kept for the merge below.
            lock (UpdatedRefs)
                if (UpdatedRefs.ContainsKey(ProjectInfo.Current))
                {
                    List<string> files = UpdatedRefs[ProjectInfo.Current];

                    // clear all other changes
                    UpdatedRefs.Clear();
                    UpdatedRefs.Add(ProjectInfo.Current, files);

					lock (DeletedRefs)
						DeletedRefs.Clear();
				}

            lock (UpdatedRefs)
                if (0 < UpdatedRefs.Count)
                {
                    foreach (var res in UpdatedRefs.ToList())
                    {
                        // Buffered paths are merged into modifiedFiles without duplicates, and
                        // needsRefresh is set on the resource.
                        res.Key.modifiedFiles = res.Key.modifiedFiles.Union(res.Value).Distinct().ToList();
                        res.Key.needsRefresh = true;
                    }

                    UpdatedRefs.Clear();
                }
            lock (DeletedRefs)
                if (0 < DeletedRefs.Count)
                {
                    foreach (var res in DeletedRefs.ToList())
                    {
                        // Deleted paths go into the same modifiedFiles list, but the resource is
                        // flagged with hasDisappearedFromDisk instead of needsRefresh.
                        res.Key.modifiedFiles = res.Key.modifiedFiles.Union(res.Value).Distinct().ToList();
                        res.Key.hasDisappearedFromDisk = true;
                    }

                    DeletedRefs.Clear();
                }
        }
    }
}
