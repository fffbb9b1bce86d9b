using System;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using ProjectTool.Debugging;
using GMTool;
using System.Security.Principal;
using SolbeTec.Resources;
using SolbeTec;
using System.IO;
using ProjectTool.Pagelist;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// This class watches for changes on disk to a project and updates its Resources' modifiedFiles documents as necessary. 
    /// </summary>
    public class ProjectFileWatcher
    {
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
                // Returns the live list, not a copy; the lock only covers the return, so callers
                // that iterate it race with IgnoreResource and the timers.
                return IgnoredResources;
            }
        }

        bool m_bEnabled = false;
        /// <summary>
        /// Turning this on starts watching straight away if a project is already known, then
        /// registers resources queued while loading. Turning it off stops watching but keeps
        /// Project, so re-enabling restarts on the same project.
        /// </summary>
        public bool Enabled { get { return m_bEnabled; } set { if (value != m_bEnabled) { m_bEnabled = value; if (m_bEnabled == true) { if (Project != null) { String path = FileIO.FolderName(ProjectInfo.GetProjectPath(Project)); StartWatching(Project, path); ProcessPendingResources(); } } else { StopWatching(); } }
                } }
        String ProjectPath = null;
        GMProject Project = null;
        public int IgnoreToleranceMs = 2000;
        /// <summary>
        /// Keys compare case-insensitively, so folder paths that differ only in case map to the
        /// same resource.
        /// </summary>
        readonly Dictionary<String, ResourceBase> ResourceFolders = new Dictionary<string, ResourceBase>(StringComparer.OrdinalIgnoreCase);
        readonly List<ResourceBase> PendingResources = new List<ResourceBase>();
        readonly Dictionary<ResourceBase, List<String>> UpdatedRefs = new Dictionary<ResourceBase, List<string>>();
        readonly Dictionary<ResourceBase, List<String>> DeletedRefs = new Dictionary<ResourceBase, List<string>>();
        readonly List<ResourceBase> IgnoredResources = new List<ResourceBase>();
        /// <summary>
        /// Timers run on thread-pool threads, so every shared collection here is locked on access.
        /// </summary>
        readonly Dictionary<ResourceBase, Timer> PendingUnignore = new Dictionary<ResourceBase, Timer>();
        readonly FileWatcher watcher = new FileWatcher();
        readonly bool ExtraDebug = false;

        /// <summary>
        /// ILostFilesHandler - handles files missing from disk. Note: This will basically ensure the file is back on disk with all its original content preserved.
        /// </summary>
        static ILostFilesHandler lostFilesHandler;

        /// <summary>
        /// Initialises the global ProjectFileWatcher using an ILostFileHandler.
        /// This must be called before any objects of this type are created.
        /// </summary>
        /// <param name="_lostFilesHandler"></param>
        public static void Initialise(ILostFilesHandler _lostFilesHandler)
        {
            lostFilesHandler = _lostFilesHandler;
        }

        #region Watching

        /// <summary>
        /// Starts the ProjectFileWatcher watching a project.
        /// </summary>
        /// <param name="_project">What Project the _path is referring to.</param>
        /// <param name="_path"></param>
        
        public void StartWatching(GMProject _project, String _path)
        {
            // A non-null ProjectPath means a watch is already running; a second start is ignored
            // until StopWatching clears it.
            if (ProjectPath != null)
            {
                //There has been an attempt to start watching twice without a stop inbetween.
                //It'll be ignored for now, as the system looks a tad overzealous in the area of stopping and starting watches anyway...
                return;
            }

            // Enabled is checked after ProjectPath, so a start while disabled leaves no state
            // behind.
            if (Enabled == false)
            {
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

            // The project itself is registered first so changes to its own folder map to
            // ProjectInfo.Current, which Tick handles before anything else.
            AddResource(Project);
            foreach (ResourceBase resource in _project.GetProjectResources(ContainerSorting.None, false))
            {
                AddResource(resource);
            }
            foreach (GMOptionsBase option in _project.Options)
            {
                AddResource(option);
            }
            
            // Handlers are attached only here and detached in StopWatching. The ProjectPath guard
            // above keeps them from being attached twice.
            watcher.OnFileModified += ResourceFileUpdated;
            watcher.OnFileDeleted += ResourceFileDeleted;
            watcher.OnFileError += OnDataFileError;
            watcher.Start(_path, false);
        }

        /// <summary>
        /// Stops the ProjectFileWatcher watching this project.
        /// </summary>
        public void StopWatching()
        {
            Console.WriteLine("ProjectFileWatcher:StopWatching:" + ProjectPath);
            
            watcher.OnFileModified -= ResourceFileUpdated;
            watcher.OnFileDeleted -= ResourceFileDeleted;
            watcher.OnFileError -= OnDataFileError;
            watcher.Stop();
            // Project is left set, so the Enabled setter can restart on the same project.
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

        #endregion Watching
        #region Public Methods
        /// <summary>
        /// Deletes a Resource from the ProjectFileWatcher.
        /// </summary>
        /// <param name="_res"></param>
        public void DeleteResource(ResourceBase _res)
        {
            string path = FileIO.ResourceReferencePath(_res.GetDirectory());

            ResourceBase oldResource = null;
            lock (ResourceFolders)
            {
                if (ResourceFolders.TryGetValue(path, out oldResource))
                {
                    // A path is removed only when it still maps to this exact resource, so
                    // deleting a stale resource cannot remove a newer one registered at the same
                    // folder.
                    if (_res == oldResource)
                    {
                        ResourceFolders.Remove(path);
                        return;
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Adds a Resource to the ProjectFileWatcher.
        /// </summary>
        /// <param name="_res"></param>
        public void AddResource(ResourceBase _res)
        {
            // During loading, resources are queued instead of mapped. ProcessPendingResources maps
            // them once watching is enabled.
            if (ProjectInfo.IsLoading)
            {
                lock (PendingResources)
                {
                    if (_res != null)
                    {
                        PendingResources.Add(_res);
                    }
                }
                return;
            }
            String resFolder = FileIO.ResourceReferencePath(_res.GetDirectory());
            lock (ResourceFolders)
            {
                // The first resource registered for a folder keeps it; later ones for the same
                // folder are silently dropped.
                if (!ResourceFolders.ContainsKey(resFolder))
                {
                    ResourceFolders.Add(resFolder, _res);
                }
            }
        }


        /// <summary>
        /// Prevents a particular Resource from sending its updated modifiedFiles. This is reset every time a new "real" modifiedFiles is sent.
        /// This is temporarily useful to stop some Resources from sending change notifications that will become mooted as a result of their own execution, such as temporary shaders.
        /// </summary>
        /// <param name="_res"></param>
        public void IgnoreResource(ResourceBase _res)
        {
            lock (IgnoredResources)
            {
                if (!IgnoredResources.Contains(_res))
                {
                    if (ExtraDebug)
                    {
                        MessageIO.ShowDebugInfo("FileWatcher: Ignoring Resource '" + _res.name + "'");
                    }
                    IgnoredResources.Add(_res);
                }
            }
            lock (PendingUnignore)
            {
                // Restarts the countdown of an unignore that is already pending, so this ignore
                // lasts at least IgnoreToleranceMs more.
                if (PendingUnignore.ContainsKey(_res))
                {
                    //If an ignore has been called while waiting for an unignore, just reset the ignore on the Resource
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        /// <summary>
        /// Sets the modifiedFiles to be watched again. This is reset by IgnoreResource.
        /// </summary>
        /// <param name="_res"></param>
        public void UnignoreResource(ResourceBase _res)
        {
            lock (PendingUnignore)
            {
                // The resource stays ignored until this timer fires once, IgnoreToleranceMs later,
                // which removes it from the ignore list.
                if (!PendingUnignore.ContainsKey(_res))
                {
                    System.Timers.Timer newTimer = new Timer(IgnoreToleranceMs);
                    newTimer.Elapsed += (_sender, _e) =>
                    {
                        Timer sender = _sender as Timer;
                        RemovePendingUnignore(_res);
                        sender.Stop();
                        sender.Dispose();
                    };
                    newTimer.Start();
                    PendingUnignore.Add(_res, newTimer);
                }
                else
                {
                    //If two different things try to unignore, just reset the count and allow the count to reach zero.
                    PendingUnignore[_res].Interval = IgnoreToleranceMs;
                }
            }
        }

        public void ClearAllIgnoredResources()
        {
            lock (PendingUnignore)
            {
                // Pending timers are dropped from the map without being stopped. Any that still
                // fire only remove entries that are already gone.
                PendingUnignore.Clear();
            }
            lock (IgnoredResources)
            {
                IgnoredResources.Clear();
            }
        }

        #endregion Public Methods
        #region Unignoring

        /// <summary>
        /// Counting down to a Resource to unignore it.
        /// Moderately icky. 
        /// </summary>
        /// <param name="_res"></param>
        void RemovePendingUnignore(ResourceBase _res)
        {
            lock (PendingUnignore)
            {
                PendingUnignore.Remove(_res);
            }
            if (ExtraDebug)
            {
                MessageIO.ShowDebugInfo("FileWatcher: Unignoring Resource '" + _res.name + "'");
            }
            lock (IgnoredResources)
            {
                IgnoredResources.Remove(_res);
            }
        }

        #endregion Unignoring
        #region File Watcher Events

        /// <summary>
        /// called whenever the FileWatcher catches modifications in the project.
        /// works through the file heirarchy intelligently to pass a Resource files modifiedFiles, rather than detecting a folder modifiedFiles.
        /// </summary>
        /// <param name="_file"></param>
        
        public void ResourceFileUpdated(string _file)
        {
            // Events can still arrive after disabling, because handlers are detached only in
            // StopWatching.
            if (!Enabled)
            {
                return;
            }
            
            if (Project?.isSaving == true)
            {
                //When saving, the ProjectFileWatcher shouldn't be doing any substantial work.
                return;
            }

            // Modification events for files that no longer exist are dropped; the delete event
            // covers them.
            if (!FileIO.CheckFileExists(_file))
            {
                //If this file has been deleted while the FileWatcher is working, it's an operation worth ignoring.
                return;
            }


            // This makes the path relative to the project folder, giving for example
            // "objects/obj_a/obj_a.yy" split into three parts.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');
            String[] splitSource = _file.Split('/');

            //Check if the file's path is appropriate for the conventional Resource system.
            //In other words, its root folder is a Resource Name, and its child folder is its ResourceType.
            //If not, then this resource probably doesn't have an appropriate folder, and the modifiedFiles can be safely ignored.

            String pth = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            if (splitSource.Length >= 2)
            {
                // The first two parts name the resource folder, for example "objects/obj_a". A
                // file one level deep falls back to its parent folder instead.
                pth = FileIO.ResourceReferencePath(FileIO.PathCombine(splitSource[0], splitSource[1]));
            }

            ResourceBase res;
            lock (ResourceFolders)
            {
                if (ResourceFolders.TryGetValue(pth, out res))
                {
                    List<String> modifs;
                    lock (UpdatedRefs)
                    {
                        // Ignored resources leave the list empty, so it is only stored when it has
                        // an entry.
                        if (!UpdatedRefs.TryGetValue(res, out modifs))
                        {
                            modifs = new List<String>();
                        }
                        lock (IgnoredResources)
                        {
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Modified '" + _file + "' as part of Resource '" + res.name + "'");
                                modifs.Add(_file);
                            }
                        }
                        if (0 < modifs.Count)
                        {
                            UpdatedRefs[res] = modifs;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// called whenever the FileWatcher catches deletions in the project.
        /// works through the file heirarchy intelligently to pass a Resource files modifiedFiles, rather than detecting a folder modifiedFiles.
        /// </summary>
        /// <param name="_file"></param>
        public void ResourceFileDeleted(string _file)
        {
            if (!Enabled)
            {
                return;
            }

            if (Project?.isSaving == true)
            {
                //When saving, the ProjectFileWatcher shouldn't be doing any substantial work.
                return;
            }

            // Unlike updates, there is no existence check, since the file is expected to be gone.
            _file = _file.Replace(ProjectPath, "");
            _file = _file.Replace('\\', '/');
            _file = _file.Trim('/');
            String[] splitSource = _file.Split('/');

            //Check if the file's path is appropriate for the conventional Resource system.
            //In other words, its root folder is a Resource Name, and its child folder is its ResourceType.
            //If not, then this resource probably doesn't have an appropriate folder, and the modifiedFiles can be safely ignored.

            String pth = FileIO.ResourceReferencePath(FileIO.FolderName(_file));
            if (splitSource.Length >= 2)
            {
                pth = FileIO.ResourceReferencePath(FileIO.PathCombine(splitSource[0], splitSource[1]));
            }

            lock (ResourceFolders)
            {
                if (ResourceFolders.TryGetValue(pth, out ResourceBase res))
                {
                    lock (DeletedRefs)
                    {
                        if (!DeletedRefs.TryGetValue(res, out List<String> deets))
                        {
                            deets = new List<String>();
                        }
                        lock (IgnoredResources)
                        {
                            if (!IgnoredResources.Contains(res))
                            {
                                MessageIO.ShowDebugInfo("FileWatcher: Deleted '" + _file + "' as part of Resource '" + res.name + "'");
                                deets.Add(_file);
                            }
                        }
                        if (0 < deets.Count)
                        {
                            DeletedRefs[res] = deets;
                        }
                    }
                }
            }
        }

        void OnDataFileError(String _message)
        {
            // The message text is not passed on; the handler gets only the project path.
            lostFilesHandler?.OnDataFileError(ProjectPath, null);
        }

        #endregion File Watcher Events
        #region Tick

        /// <summary>
        /// If a loading operation happens while the watcher is enabled, something's gone wrong.
        /// ProcessPendingResources cleans up the mess.
        /// </summary>
        public void ProcessPendingResources()
        {
            // Not locked, unlike AddResource. It must not run while a load is still adding to the
            // list.
            foreach (ResourceBase res in PendingResources)
            {
                String resFolder = FileIO.ResourceReferencePath(res.GetDirectory());
                lock (ResourceFolders)
                {
                    if (!ResourceFolders.ContainsKey(resFolder))
                    {
                        ResourceFolders.Add(resFolder, res);
                    }
                }
            }
            PendingResources.Clear();
        }

        /// <summary>
        /// Sends the accumulated updated and deleted Resource modifiedFiles.
        /// Does not run while the project is saving.
        /// </summary>
        public void Tick()
        {
            // The inner watcher ticks even while disabled or saving; only the handing-out of
            // changes is skipped.
            watcher.Tick();
            if (!Enabled)
            {
                return;
            }

            //When saving, the project file watcher shouldn't be processing modifiedFiles.
            if (Project?.isSaving == true)
            {
                return;
            }

            lock (UpdatedRefs)
            {
                /* If the modifiedFiles are for the Project, drop all other pending modifiedFiles as any later action
                 * must occur on an updated project */
                if (UpdatedRefs.ContainsKey(ProjectInfo.Current))
                {
                    List<String> proj = UpdatedRefs[ProjectInfo.Current];
                    UpdatedRefs.Clear();
                    UpdatedRefs.Add(ProjectInfo.Current, proj);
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
                    foreach (KeyValuePair<ResourceBase, List<String>> refbundle in UpdatedRefs.ToList())
                    {
                        // Merges with files already recorded on the resource, so repeated changes
                        // before it refreshes collect without duplicates.
                        refbundle.Key.modifiedFiles = refbundle.Key.modifiedFiles.Union(refbundle.Value).Distinct().ToList();
                        refbundle.Key.needsRefresh = true;
                    }
                    UpdatedRefs.Clear();
                }
            }
            lock (DeletedRefs)
            {
                if (0 < DeletedRefs.Count)
                {
                    foreach (KeyValuePair<ResourceBase, List<String>> refbundle in DeletedRefs.ToList())
                    {
                        refbundle.Key.modifiedFiles = refbundle.Key.modifiedFiles.Union(refbundle.Value).Distinct().ToList();
                        // Deleted files also go into modifiedFiles, so the resource can see which
                        // files went missing.
                        refbundle.Key.hasDisappearedFromDisk = true;
                    }
                    DeletedRefs.Clear();
                }
            }
        }

        #endregion Tick
    }
}
