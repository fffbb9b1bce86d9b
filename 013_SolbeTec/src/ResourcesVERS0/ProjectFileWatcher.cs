/*
 * Tracks which project resource owns each changed or deleted file on disk and flags that resource.
 * Resources are indexed by reference path in ResourceFolders. Watcher events map a file to a
 * resource and queue the file in UpdatedRefs or DeletedRefs, and Tick later moves the queued files
 * onto the resources and sets their refresh or disappeared flags. Resources in IgnoredResources
 * queue nothing, and UnignoreResource lifts that only after a timer delay. Enabled must be true
 * before StartWatching does anything, and resources added while the project is loading wait in
 * PendingResources until ProcessPendingResources runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SolbeTec.Resources
{
    public class ProjectFileWatcher
    {
        /// <summary>
        /// Returns a copy of the registered reference paths, taken under the lock so later
        /// registrations don't change it.
        /// </summary>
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

        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                // Only a real change acts. m_bEnabled is assigned before StartWatching is called
                // because StartWatching returns at once while Enabled is false.
                if (value != m_bEnabled)
                {
                    m_bEnabled = value;
                    if (m_bEnabled)
                    {
                        // Project is only set by StartWatching, so enabling before any project was
                        // watched starts nothing; re-enabling after StopWatching restarts on the
                        // same project's folder and then registers the resources queued while
                        // loading.
                        if (Project != null)
                        {
                            var projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(Project));
                            StartWatching(Project, projectPath);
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

        /// <summary>
        /// Delay in milliseconds before an unignored resource's events count again, measured from
        /// the last UnignoreResource call or timer reset; a new value applies only to timers
        /// created or reset afterwards.
        /// </summary>
        public int IgnoreToleranceMs = 2000;

        /// <summary>
        /// Keys compare without regard to case, and the first resource registered under a key keeps
        /// it.
        /// </summary>
        readonly private Dictionary<string, ResourceBase> ResourceFolders = new Dictionary<string, ResourceBase>(StringComparer.OrdinalIgnoreCase);
        readonly private List<ResourceBase> PendingResources = new List<ResourceBase>();

        /// <summary>
        /// Files reported since the last Tick, per resource; a resource gets an entry only once at
        /// least one of its files is queued.
        /// </summary>
        readonly private Dictionary<ResourceBase, List<string>> UpdatedRefs = new Dictionary<ResourceBase, List<string>>();
        readonly private Dictionary<ResourceBase, List<string>> DeletedRefs = new Dictionary<ResourceBase, List<string>>();

        /// <summary>
        /// Resources whose file events are currently dropped; PendingUnignore holds, per resource,
        /// the timer that will remove it from this list.
        /// </summary>
        readonly private List<ResourceBase> IgnoredResources = new List<ResourceBase>();
        readonly private Dictionary<ResourceBase, Timer> PendingUnignore = new Dictionary<ResourceBase, Timer>();

        readonly private FileWatcher watcher = new FileWatcher();
        private string ProjectPath;
        private GMProject Project;
        readonly private bool ExtraDebug = false;
        /// <summary>
        /// Shared by all instances and set through Initialise; while it is null, watcher errors are
        /// dropped.
        /// </summary>
        static private ILostFilesHandler lostFilesHandler = null;

        private bool m_bEnabled = false;

        public static void Initialise(ILostFilesHandler _lostFilesHandler)
        {
            lostFilesHandler = _lostFilesHandler;
        }

        /// <summary>
        /// Does nothing while already watching (ProjectPath set) or while disabled. Otherwise it
        /// rebuilds the index from scratch: the project itself, every resource returned by
        /// GetProjectResources, then each options entry.
        /// </summary>
        public void StartWatching(GMProject _project, string _path)
        {
            if (ProjectPath != null)
            {
                // already running
                return;
            }

            if (!this.Enabled)
            {
                // we are disabed
                return;
            }

            Console.WriteLine("ProjectFileWatcher:StartWatching:" + _path);
            ProjectPath = _path;
            Project = _project;
            lock (ResourceFolders)
            {
                ResourceFolders.Clear();
            }
            lock (UpdatedRefs)
            {
                UpdatedRefs.Clear();
            }
            lock (DeletedRefs)
            {
                DeletedRefs.Clear();
            }

            // flatten all the resources and put them in a list
            AddResource(Project);
            foreach (var resource in _project.GetProjectResources(ContainerSorting.None, true))
            {
                AddResource(resource);
            }

            // add in the options
            foreach (var resource in _project.Options)
            {
                AddResource(resource);
            }

            // Handlers are added on each start and removed in StopWatching, so each start and stop
            // pair leaves one subscription per event.
            watcher.OnFileModified += ResourceFileUpdated;
            watcher.OnFileDeleted += ResourceFileDeleted;
            watcher.OnFileError += OnDataFileError;
            watcher.Start(_path);
        }

        public void StopWatching()
        {
            Console.WriteLine("ProjectFileWatcher:StopWatching:" + ProjectPath);
            watcher.OnFileModified -= ResourceFileUpdated;
            watcher.OnFileDeleted -= ResourceFileDeleted;
            watcher.OnFileError -= OnDataFileError;
            watcher.Stop();

            // Clearing ProjectPath lets a later StartWatching run again; Project, the ignore list
            // and the pending resources are kept.
            ProjectPath = null;
            lock (ResourceFolders)
            {
                ResourceFolders.Clear();
            }
            lock (UpdatedRefs)
            {
                UpdatedRefs.Clear();
            }
            lock (DeletedRefs)
            {
                DeletedRefs.Clear();
            }
        }

        /// <summary>
        /// Removes the index entry only when it still points at this exact instance, so a different
        /// resource now registered under the same path stays.
        /// </summary>
        public void DeleteResource(ResourceBase _res)
        {
            var refPath = FileIO.ResourceReferencePath(_res.GetDirectory());
            ResourceBase res = null;

            lock (ResourceFolders)
            {
                if (ResourceFolders.TryGetValue(refPath, out res))
                {
                    if (_res == res)
                    {
                        ResourceFolders.Remove(refPath);
                    }
                }
            }
        }

        /// <summary>
        /// While ProjectInfo.IsLoading is true, resources are queued instead of indexed and a null
        /// resource is skipped; otherwise a resource whose reference path is already registered is
        /// left out, so the first registration wins.
        /// </summary>
        public void AddResource(ResourceBase _res)
        {
            if (ProjectInfo.IsLoading)
            {
                // We are in the middle of loading... stop the project becoming messed up!
                lock (PendingResources)
                {
                    if (_res != null)
                        PendingResources.Add(_res);
                }
            }
            else
            {
                var refPath = FileIO.ResourceReferencePath(_res.GetDirectory());
                lock (ResourceFolders)
                {
                    if (!ResourceFolders.ContainsKey(refPath))
                    {
                        ResourceFolders.Add(refPath, _res);
                    }
                }
            }
        }
        /// <summary>
        /// Stops the resource's events from being queued until its unignore timer fires or
        /// ClearAllIgnoredResources runs.
        /// </summary>
        public void IgnoreResource(ResourceBase _res)
        {
            lock (IgnoredResources)
            {
                if (!IgnoredResources.Contains(_res))
                {
                    if (ExtraDebug)
                        MessageIO.ShowDebugInfo("FileWatcher: Ignoring Resource '" + _res.name + "'");
                    IgnoredResources.Add(_res);
                }
            }

            // incase there are any pending tasks to unignore, push the dates back
            lock (PendingUnignore)
            {
                // Setting Interval on a running System.Timers.Timer restarts its count, so an
                // ignore request during a pending unignore pushes it back to a full
                // IgnoreToleranceMs.
                if (PendingUnignore.ContainsKey(_res))
                {
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        /// <summary>
        /// Lifts the ignore only after IgnoreToleranceMs, so file events arriving within that
        /// window are still dropped. With the default 2000, a call at t=0 unignores at about
        /// t=2000; a second call at t=1500 resets the same timer and moves this to about t=3500.
        /// </summary>
        public void UnignoreResource(ResourceBase _res)
        {
            lock (PendingUnignore)
            {
                if (!PendingUnignore.ContainsKey(_res))
                {
                    // we don't have a timer on this already, make a new one
                    var tmr = new Timer(IgnoreToleranceMs);
                    // Elapsed runs on a thread-pool thread, which is why RemovePendingUnignore
                    // takes locks; the handler stops and disposes its timer after its first run.
                    tmr.Elapsed += (_sender, _e) =>
                    {
                        var senderTimer = _sender as Timer;
                        RemovePendingUnignore(_res);
                        senderTimer.Stop();
                        senderTimer.Dispose();
                    };
                    tmr.Start();
                    PendingUnignore.Add(_res, tmr);
                }
                else
                {
                    // we already have a timer on it, let's up the ante!
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        /// <summary>
        /// Empties both the timer map and the ignore list, so the events of every resource count
        /// again at once.
        /// </summary>
        public void ClearAllIgnoredResources()
        {
            lock (PendingUnignore)
            {
                PendingUnignore.Clear();
            }

            lock (IgnoredResources)
            {
                IgnoredResources.Clear();
            }
        }

        private void RemovePendingUnignore(ResourceBase _res)
        {
            lock (PendingUnignore)
            {
                PendingUnignore.Remove(_res);
            }

            if (ExtraDebug)
                MessageIO.ShowDebugInfo("FileWatcher: Unignoring Resource '" + _res.name + "'");
            lock (IgnoredResources)
            {
                IgnoredResources.Remove(_res);
            }
        }

        /// <summary>
        /// Drops the event when disabled, while the project is saving, for anything under the
        /// datafiles folder, or when the file no longer exists; files that map to no registered
        /// resource are dropped too.
        /// </summary>
        public void ResourceFileUpdated(string _file)
        {
            if (!this.Enabled)
            {
                // we are disabed
                return;
            }

            // skip if this an intermediate
            if (Project?.isSaving == true)
                return;

            // skip if it's a file in the datafiles directory
            if (_file.StartsWith(Path.Combine(ProjectPath, "datafiles")))
                return;

            // skip if the file doesn't exist
            if (FileIO.CheckFileExists(_file) == false)
                return;

            // strip out the system full path stuff
            _file = _file.Replace(ProjectPath, "");
            // Paths are made relative with forward slashes: with ProjectPath C:\proj,
            // C:\proj\sprites\spr_a\frame.png becomes sprites/spr_a/frame.png.
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');

            // see if the top two parts of the subpath would yeild a resource configurations path, we need to get the resource itself
            var parts = _file.Split('/');
            var refPath = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            // A file two or more levels deep is attributed to the folder formed by its first two
            // parts, e.g. sprites/spr_a above, however deep it sits; a top-level file uses
            // FileIO.FolderName of its path instead.
            if (2 <= parts.Length)
            {
                refPath = FileIO.ResourceReferencePath(FileIO.PathCombine(parts[0], parts[1]));
            }

            ResourceBase res;
            lock (ResourceFolders)
            {
                // Locks nest as ResourceFolders, then the queue, then IgnoredResources, and Tick
                // takes UpdatedRefs before DeletedRefs; no method here takes them in reverse, and
                // new code should keep this order.
                if (ResourceFolders.TryGetValue(refPath, out res))
                {
                    List<string> files;
                    lock (UpdatedRefs)
                    {
                        if (!UpdatedRefs.TryGetValue(res, out files))
                        {
                            files = new List<string>();
                        }

                        lock (IgnoredResources)
                        {
                            // Files of ignored resources are not queued, and an empty list is
                            // never stored, so an ignored resource with nothing queued gains no
                            // UpdatedRefs entry.
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Modified '" + _file + "' as part of Resource '" + res.name + "'");
                                files.Add(_file);
                            }
                        }
                        if (0 < files.Count)
                        {
                            UpdatedRefs[res] = files;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as ResourceFileUpdated but skips the existence check, since a
        /// deleted file is gone, and queues the file in DeletedRefs.
        /// </summary>
        public void ResourceFileDeleted(string _file)
        {
            if (!this.Enabled)
            {
                // we are disabed
                return;
            }

            // skip if this an intermediate
            if (Project?.isSaving == true)
                return;

            // skip if it's a file in the datafiles directory
            if (_file.StartsWith(Path.Combine(ProjectPath, "datafiles")))
                return;

            // strip out the system full path stuff
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');

            // see if the top two parts of the subpath would yeild a resource configurations path, we need to get the resource itself
            var parts = _file.Split('/');
            var refPath = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            if (2 <= parts.Length)
            {
                refPath = FileIO.ResourceReferencePath(FileIO.PathCombine(parts[0], parts[1]));
            }

            ResourceBase res;
            lock (ResourceFolders)
            {
                if (ResourceFolders.TryGetValue(refPath, out res))
                {
                    List<string> files;
                    lock (DeletedRefs)
                    {
                        if (!DeletedRefs.TryGetValue(res, out files))
                        {
                            files = new List<string>();
                        }

                        lock (IgnoredResources)
                        {
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Deleted '" + _file + "' as part of Resource '" + res.name + "'");
                                files.Add(_file);
                            }
                        }
                        if (0 < files.Count)
                        {
                            DeletedRefs[res] = files;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The message text is not passed on; the handler receives only the project folder and
        /// null.
        /// </summary>
        private void OnDataFileError(string _message)
        {
            lostFilesHandler?.OnDataFileError(ProjectPath, null);
        }
        /// <summary>
        /// Registers queued resources under the same first-wins rule as AddResource, then empties
        /// the queue.
        /// </summary>
        public void ProcessPendingResources()
        {
            foreach (var res in PendingResources)
            {
                var refPath = FileIO.ResourceReferencePath(res.GetDirectory());
                lock (ResourceFolders)
                {
                    if (!ResourceFolders.ContainsKey(refPath))
                    {
                        ResourceFolders.Add(refPath, res);
                    }
                }
            }

            PendingResources.Clear();
        }

        /// <summary>
        /// The underlying watcher is ticked even when disabled; queued changes are applied only
        /// when enabled and the project is not saving.
        /// </summary>
        public void Tick()
        {
            watcher.Tick();

            if (!this.Enabled)
            {
                // we are disabed
                return;
            }

            // skip if this an intermediate
            if (Project?.isSaving == true)
                return;

            // if the project itself was updated, keep only its changes and drop all the others
            lock (UpdatedRefs)
            {
                // When the project itself has changes, every other resource's updates and all
                // deletions are discarded; e.g. queued changes for the project and spr_a plus a
                // deleted file of obj_b leave only the project's files.
                if (UpdatedRefs.ContainsKey(ProjectInfo.Current))
                {
                    var files = UpdatedRefs[ProjectInfo.Current];
                    UpdatedRefs.Clear();
                    UpdatedRefs.Add(ProjectInfo.Current, files);
                    lock (DeletedRefs)
                    {
                        DeletedRefs.Clear();
                    }
                }
            }

            lock (UpdatedRefs)
            {
                if (0 < UpdatedRefs.Count)
                {
                    // Union already removes duplicates, so a resource holding a.png that is
                    // reported a.png and b.png ends with a.png and b.png, and needsRefresh is set.
                    foreach (var updated in UpdatedRefs.ToList())
                    {
                        // merge the newly modified files on the end of the resources modified files
                        updated.Key.modifiedFiles = updated.Key.modifiedFiles.Union(updated.Value).Distinct().ToList(); // Distinct isn't needed but protects against future changes
                        updated.Key.needsRefresh = true;
                    }
                    UpdatedRefs.Clear();
                }
            }

            lock (DeletedRefs)
            {
                if (0 < DeletedRefs.Count)
                {
                    foreach (var updated in DeletedRefs.ToList())
                    {
                        // merge the newly modified files on the end of the resources modified files
                        updated.Key.modifiedFiles = updated.Key.modifiedFiles.Union(updated.Value).Distinct().ToList(); // Distinct isn't needed but protects against future changes
                        // Deleted files are also merged into modifiedFiles, with
                        // hasDisappearedFromDisk set instead of needsRefresh.
                        updated.Key.hasDisappearedFromDisk = true;
                    }
                    DeletedRefs.Clear();
                }
            }
        }

    } // end of ProjectFileWatcher class
}  // end of Namespace SolbeTec.Resources
