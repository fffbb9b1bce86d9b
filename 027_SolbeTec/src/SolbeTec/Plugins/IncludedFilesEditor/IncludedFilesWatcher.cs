using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using System.IO;
using SolbeTec.FileAPI;
using Core.CoreOS.FileAPI;
using System;
using System.Linq;
using static SolbeTec.Plugins.IncludedFilesEditor.IncludedFilesWatcher;

namespace SolbeTec.Plugins.IncludedFilesEditor
{
    public static class IncludedFilesWatcher
    {
        #region members
        /// <summary>
        /// Map keys are always passed through ResourceReferencePath so that lookups match paths
        /// reported by the watcher.
        /// </summary>
        static private FileSystemWatcher mFileWatcher = null;
        static private Dictionary<string, GMIncludedFile> mFileRefs = new Dictionary<string, GMIncludedFile>();
        static private string mProjectPath = string.Empty;
        static private string mDataFilePath = string.Empty;
        static private long mIdeTickCmd = 0;
        static ILostFilesHandler lostFilesHandler = new LostFilesHandler();
        public class WatcherEvent
        {
            public enum EventType
            {
                Created,
                Modified,
                Renamed,
                Deleted,
                Error
            }

            public WatcherEvent(EventType _type, Dictionary<string,string> _data)
            {
                mType = _type;
                mData = _data;
            }

            public EventType mType;
            public Dictionary<string, string> mData;
        }
        /// <summary>
        /// WatcherEvents is written from watcher threads and is also the lock object. TickEvents is
        /// only touched in Tick.
        /// </summary>
        static public Queue<WatcherEvent> WatcherEvents = new Queue<WatcherEvent>();
        static public Queue<WatcherEvent> TickEvents = new Queue<WatcherEvent>();
        #endregion

        #region Function Lambdas

        static private bool mInitialSave = false;

        static object mInitialCheckLock = new object();
        static int mInitialCheckCount = 0;

        // Events for when Included Files are created, deleted or modified.
        public delegate void IncludedFileCreatedDelegate(GMIncludedFile _id);
        public static event IncludedFileCreatedDelegate OnIncludedFileCreated;

        public delegate void IncludedFileDeletedDelegate(GMIncludedFile _id);
        public static event IncludedFileDeletedDelegate OnIncludedFileDeleted;

        public delegate void IncludedFileModifiedDelegate(GMIncludedFile _id);
        public static event IncludedFileModifiedDelegate OnIncludedFileModified;
        #endregion

        #region Lifecycle

        // This is called on startup to create a function that will be called when a new project is created or loaded.
        static public void Initialise()
        {
            IDE.OnProjectLoaded.DoEveryTime(OnProjectLoaded);
            IDE.OnProjectClosed.DoEveryTime(OnProjectClosed);
            IDE.OnProjectSaved.DoEveryTime(OnProjectSaved);
        }

        // Every time a project is loaded, start watching for included files to be created and deleted on this directory.
        static public void OnProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage) {
            UpdateAfterProjectLoaded();
        }

        /// <summary>
        /// Points the paths at the current project, stops any running watcher and records the
        /// project's included files. It creates the data folder if it is missing. Watching itself
        /// starts on the first save or from Tick.
        /// </summary>
        static void UpdateAfterProjectLoaded()
        {
            if (ProjectInfo.Current == null)
                return;

            mProjectPath = FileAPIPath.GetDirectoryName(ProjectInfo.Current.pathToYYP);
            mDataFilePath = FileAPIPath.Combine(mProjectPath, "datafiles");

            if (mFileWatcher != null)
                StopCurrentFileWatcher();
            mFileRefs = new Dictionary<string, GMIncludedFile>();
            
            // Make sure the datafiles directory exists
            if (FileSystem.DirectoryExists(mDataFilePath).wait() != FileError.OK)
            {
                FileSystem.CreateDirectory(mDataFilePath).wait();
            }
            
            // Record all the "included files" found in the project.
            foreach (var file in ProjectInfo.Current.IncludedFiles.ToList())
            {
                string path = FileIO.ResourceReferencePath(FileAPIPath.Combine(mProjectPath, file.filePath, file.name));
                // Add path from project
                if (!mFileRefs.ContainsKey(path))
                {
                    mFileRefs.Add(path, file);
                }
            }
            
            mInitialSave = true;
        }

       
        /// <summary>
        /// Runs from the main loop. It moves the queued watcher events out under the lock, then
        /// handles at most 100 of them per call, so a large burst is spread over several ticks.
        /// </summary>
        static public void Tick()
        {
            if (ProjectInfo.Current == null)
                return;

            // Pull events from FS Watcher into Tick Event Queue for batch processing
            lock(WatcherEvents)
            {
                while(0 < WatcherEvents.Count)
                {
                    TickEvents.Enqueue(WatcherEvents.Dequeue());
                }
            }

            // Process some events
            int remInc = 100;
            // Total is taken before any event is handled, so the progress bar measures against the
            // whole batch. With a total of 250, after 100 events 150 remain, 150/250 is 0.6, and
            // the bar shows 0.4.
            int total = TickEvents.Count;
            while(0 < TickEvents.Count && 0 < remInc--)
            {
                WatcherEvent ev = TickEvents.Dequeue();
                switch(ev.mType)
                {
                    case WatcherEvent.EventType.Created:
                        {
                            onDataFileCreated(ev.mData["path"]);
                        }
                        break;
                    case WatcherEvent.EventType.Modified:
                        {
                            onDataFileModified(ev.mData["path"]);
                        }
                        break;
                    case WatcherEvent.EventType.Renamed:
                        {
                            onDataFileRenamed(ev.mData["from"], ev.mData["to"]);
                        }
                        break;
                    case WatcherEvent.EventType.Deleted:
                        {
                            // A delete that is directly followed by a create is treated as a
                            // rename of the first path to the second. This keeps the existing
                            // project entry and its references instead of removing it and adding a
                            // new one.
                            if ( 0 < TickEvents.Count && TickEvents.Peek().mType == WatcherEvent.EventType.Created)
                            {
                                // This is a rename, easiest to handle it that way to make sure we keep project references
                                WatcherEvent wev = TickEvents.Dequeue();
                                onDataFileRenamed(ev.mData["path"], wev.mData["path"]);
                            }
                            else
                                // Just deleted
                                onDataFileDeleted(ev.mData["path"]);
                        }
                        break;
                    case WatcherEvent.EventType.Error:
                        {
                            onDataFileError(ev.mData["message"]);
                        }
                        break;
                }
                float progress = (float)TickEvents.Count / total;
                IDE.UpdateProgressBar("IncludedFiles", 1.0f - progress);
                if (TickEvents.Count == 0)
                {
                    IDE.CompleteProgressBar("IncludedFiles");
                }
            }

            // If the scan is complete, and we haven't yet set up watchers, set the watchers up
            if (mFileWatcher == null && ProjectInfo.Current != null && TickEvents.Count == 0)
            {
                StartFileWatcher();
            }
        }

        /// <summary>
        /// Events are turned off before the watcher is disposed so no more records are queued. The
        /// map and the Tick command are cleared with it, so StartFileWatcher can later set them up
        /// fresh.
        /// </summary>
        static void StopCurrentFileWatcher()
        {
            if (mFileWatcher != null)
            {
                mFileWatcher.EnableRaisingEvents = false;
                mFileWatcher.Dispose();
                mFileWatcher = null;

                mFileRefs.Clear();
                
                if (ProjectInfo.Current != null)
                    FileSystem.CancelIgnoreSubDirectoryChanges(mProjectPath, "datafiles");

                // Remove Tick if active
                Command.remove(mIdeTickCmd);
                mIdeTickCmd = 0;
            }
        }

        // When a project is closed, no longer watch for included file changes.
        static public void OnProjectClosed()
        {
            StopCurrentFileWatcher();
        }

        static public void OnProjectSaved(bool _success, Exception _serialiseException)
        {
            if (!_success || ProjectInfo.Current == null)
                return;

            // Don't do any datafile work if we're exporting
            if (ProjectInfo.Exporting)
                return;

            // Check in case a "Save As" has been performed.
            if (FileAPIPath.GetDirectoryName(ProjectInfo.Current.pathToYYP) != mProjectPath)
            {
                OnProjectClosed();
                UpdateAfterProjectLoaded();
            }

            // The watcher is started on the first successful save after a load and not on later
            // saves.
            if (mInitialSave)
            {
                mInitialSave = false;
                StartFileWatcher();
            }
        }

        /// <summary>
        /// Stop the currently active file watcher (if one is active) and start a new one
        /// </summary>
        static public void RestartFileWatcher()
        {
            StopCurrentFileWatcher();
            StartFileWatcher();
        }
        #endregion

        #region Watcher Handling
        /// <summary>
        /// Builds the map of tracked files, scans the data folder, tidies the project list, then
        /// starts watching and registers Tick in the main loop. It returns at once if a watcher
        /// already exists or no data folder path has been set.
        /// </summary>
        static private void StartFileWatcher()
        {
            if (mFileWatcher != null)
                return;

            if (string.IsNullOrWhiteSpace(mDataFilePath))
                return;

            if (!SolbeTec.Resources.FileIO.CheckFolderExists(mDataFilePath))
                SolbeTec.Resources.FileIO.CreateFolder(mDataFilePath);

            // Dictionary of paths, will be used to track files deleted while we're not watching the file system
            mFileRefs.Clear();
            foreach(var file in ProjectInfo.Current.IncludedFiles.ToList())
            {
                mFileRefs.TryAdd(FileIO.ResourceReferencePath(FileIO.PathCombine(FileIO.FolderName(ProjectInfo.Current.pathToYYP), file.fullFilePath)), file);
            }

            doDirectoryScan(new DirectoryInfo(mDataFilePath));

            // Make sure we've removed duplicate entries
            List<GMIncludedFile> copy = ProjectInfo.Current.IncludedFiles.ToList();
            copy.Reverse();
            foreach (var file in copy.Except(copy.DistinctBy(_file => FileIO.PathCombine(_file.filePath, _file.name))))
            {
                file.RemoveResourceFromProject();
            }   
            
            // Sorting by fullFilePath is skipped when the list is already in order.
            if (!ProjectInfo.Current.IncludedFiles.IsOrdered((a, b) => a.fullFilePath.CompareTo(b.fullFilePath)))
                ProjectInfo.Current.IncludedFiles.Sort((a, b) => a.fullFilePath.CompareTo(b.fullFilePath));


            // Include the FIle watcher
            mFileWatcher = new FileSystemWatcher(mDataFilePath);
            // A buffer larger than the 8 KB default lets bursts of changes, such as copying a
            // whole folder, be held without overflowing. An overflow arrives as an Error event.
            mFileWatcher.InternalBufferSize = 32768;
            // The watcher raises these events on worker threads, so each handler only queues a
            // record under the WatcherEvents lock. All project changes happen later in Tick on the
            // main loop.
            mFileWatcher.Created += (object _o, FileSystemEventArgs _e) =>
            {
                lock(WatcherEvents)
                {
                    Dictionary<string, string> ev = new Dictionary<string, string>();
                    ev["path"] = _e.FullPath;
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Created, ev));
                }
            };
            mFileWatcher.Changed += (object _o, FileSystemEventArgs _e) =>
            {
                // File was modified
                lock(WatcherEvents)
                {
                    Dictionary<string, string> ev = new Dictionary<string, string>();
                    ev["path"] = _e.FullPath;
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Modified, ev));
                }
            };
            mFileWatcher.Deleted += (object _o, FileSystemEventArgs _e) =>
            {
                // File was deleted
                lock(WatcherEvents)
                {
                    Dictionary<string, string> ev = new Dictionary<string, string>();
                    ev["path"] = _e.FullPath;
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Deleted, ev));
                }
            };
            mFileWatcher.Renamed += (object _o, RenamedEventArgs _e) =>
            {
                lock(WatcherEvents)
                {
                    Dictionary<string, string> ev = new Dictionary<string, string>();
                    ev["from"] = _e.OldFullPath;
                    ev["to"] = _e.FullPath;
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Renamed, ev));
                }
            };
            mFileWatcher.Error += (object _o, ErrorEventArgs _e) =>
            {
                lock(WatcherEvents)
                {
                    Dictionary<string, string> ev = new Dictionary<string, string>();
                    ev["message"] = _e.GetException().Message;
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Error, ev));
                }
            };

            mFileWatcher.IncludeSubdirectories = true;
            // Only file name and last write changes raise events. Changes to attributes alone are
            // not reported.
            mFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            mFileWatcher.EnableRaisingEvents = true;

            // Add tick method into main loop
            if (mIdeTickCmd != 0)
                Command.remove(mIdeTickCmd);
            mIdeTickCmd = Command.add(Tick, "ide_tick", "Tick the Included Files Watcher", "Tick the Included Files Watcher");
        }
        #endregion

        #region Function Handlers

        /// <summary>
        /// Adds a project entry for a file that exists on disk and is not yet tracked. The check
        /// runs in a callback, so the entry is added when the existence check completes.
        /// </summary>
        static private void onDataFileCreated(string _path, bool _throwEvent = true)
        {
            _path = FileIO.ResourceReferencePath(_path);
            var ext = FileAPIPath.GetExtension(_path);
            if (ext == ".DS_Store")
                return;
            var err = FileSystem.FileExists(_path, (_success, _ud) => {
                if (ProjectInfo.Current == null)
                    return;
                if ((FileError)_success == FileError.OK)
                {
                    GMIncludedFile file = null;
                    if (!mFileRefs.TryGetValue(_path, out file))
                    {
                        file = new GMIncludedFile();
                        file.name = FileAPIPath.GetFileName(_path);
                        // This strips the project folder and its separator, so the path must lie
                        // under mProjectPath. For example, with a project at C:/p, the path
                        // C:/p/datafiles/a/b.png becomes datafiles/a/b.png, and filePath becomes
                        // datafiles/a.
                        file.filePath = FileAPIPath.GetDirectoryName(_path.Substring(mProjectPath.Length + 1));
                        ProjectInfo.Current.AddResourceToProject(file, null, true, true);
                        file.parent = ProjectInfo.Current;
                        mFileRefs.Add(_path, file);
                    }

                    // Only generate Create events once
                    lock(mInitialCheckLock)
                    {
                        if (0 < mInitialCheckCount)
                        {
                            --mInitialCheckCount;
                            if (mInitialCheckCount == 0)
                            {
                                _throwEvent = true;
                            }
                        }
                    }

                    // Trigger callback
                    if (_throwEvent)
                        OnIncludedFileCreated?.Invoke(file);
                }
            }, null);

            // If there's an error, the file doesn't exist so nothing should happen.
        }

        /// <summary>
        /// Raises a Modified event for a tracked file. An untracked path is handled as a new file.
        /// </summary>
        static private void onDataFileModified(string _path)
        {
            GMIncludedFile file;
            _path = FileIO.ResourceReferencePath(_path);
            if(mFileRefs.TryGetValue(_path, out file))
                OnIncludedFileModified?.Invoke(file);
            else
            {
                // This can happen if a File.CopyTo is used rather than a File.Create/File.Write for a new file - this should fix it.
                // Messy file system behaviour moment...
                onDataFileCreated(_path);
            }
        }

        /// <summary>
        /// Removes a tracked file from the project and from the map, then raises the deleted event.
        /// </summary>
        static private void onDataFileDeleted(string _path)
        {
            _path = FileIO.ResourceReferencePath(_path);

            if (FileIO.CheckFolderExists(_path))
            {
                foreach (var path in mFileRefs.Keys.ToList())
                {
                    if (path.StartsWith(_path + "/"))
                        onDataFileDeleted(path);
                }
            }

            GMIncludedFile file;
            if (mFileRefs.TryGetValue(_path, out file))
            {
                file.RemoveResourceFromProject();
                mFileRefs.Remove(_path);
            }
            OnIncludedFileDeleted?.Invoke(file);
        }

        /// <summary>
        /// If the old path is tracked, the entry is renamed in place and keeps its project
        /// references. Otherwise the old path is treated as a folder, and every tracked file under
        /// it is moved. If nothing matches, the new path is handled as a created file.
        /// </summary>
        static private void onDataFileRenamed(string _from, string _to)
        {
            GMIncludedFile file;
            _from = FileIO.ResourceReferencePath(_from);
            _to = FileIO.ResourceReferencePath(_to);
            if(mFileRefs.TryGetValue(_from, out file))
            {
                file.name = FileAPIPath.GetFileName(_to);
                file.filePath = FileAPIPath.GetDirectoryName(_to.Substring(mProjectPath.Length + 1));
                mFileRefs.Remove(_from);
                mFileRefs[_to] = file;
                onDataFileModified(_to); //assuming that it's also been modified (timestamp etc.)
                return;
            }
            else if (!mFileRefs.ContainsKey(_to))
            {
                // Check to see if a folder has been renamed, in which case we need to rename all contained files within
                string folderFrom = _from.Substring(mProjectPath.Length + 1);
                string folderTo = _to.Substring(mProjectPath.Length + 1);
                var filesInFolder = new List<GMIncludedFile>();
                foreach(var val in mFileRefs.Values)
                {
                    if (val.filePath == folderFrom || val.filePath.StartsWith(folderFrom + "/")) //can't just do startswith or rename will break if we have similar paths
                    {
                        filesInFolder.Add(val);
                    }
                }
                foreach(var include in filesInFolder)
                {
                    _from = FileIO.ResourceReferencePath(FileIO.PathCombine(mProjectPath, include.fullFilePath));
                    // For a folder rename of datafiles/img to datafiles/pics, an entry at
                    // datafiles/img/ui becomes datafiles/pics/ui.
                    include.filePath = include.filePath.Replace(folderFrom, folderTo);
                    _to = FileIO.ResourceReferencePath(FileIO.PathCombine(mProjectPath, include.fullFilePath));
                    // The old key is computed before filePath changes and the new key after, so
                    // the map entry moves to the new path.
                    mFileRefs.Remove(_from);
                    mFileRefs[_to] = include;
                    onDataFileModified(_to); //assuming that it's also been modified (timestamp etc.)
                }
                if (!filesInFolder.Any())
                {
                    // It's possible for the source to not exist if a datafile is created with a different name and then renamed within an extremely short space of time (e.g. NotePad++).
                    // If this happens, just try to create the file again - if the source file is missing still it'll fail silently.
                    onDataFileCreated(_to); 
                }
            }
        }

        /// <summary>
        /// Watcher errors, including buffer overflow, are logged and then passed to the lost files
        /// handler, which is given the reload routine.
        /// </summary>
        static private void onDataFileError(string _message)
        {
            Log.WriteLine(eLog.Error, "Included Files Watcher: " + _message);

            // Try again - if the datafile directory can't be found, the project is closed.
            lostFilesHandler.OnDataFileError(mProjectPath, UpdateAfterProjectLoaded);
        }
        #endregion

        #region Directory Parsers
        /// <summary>
        /// Walks subfolders before the files of each folder. Any exception during the scan logs an
        /// error and closes the project through the lost files handler.
        /// </summary>
        static private void doDirectoryScan(DirectoryInfo _dir)
        {
            try
            {
                // Reset count
                lock(mInitialCheckLock)
                {
                    mInitialCheckCount = 0;
                }

                // Recursively add subdirectories first
                foreach (var sub in _dir.GetDirectories())
                    doDirectoryScan(sub);

                foreach (var file in _dir.GetFiles())
                {
                    lock(mInitialCheckLock)
                    {
                        ++mInitialCheckCount;
                    }

                    onDataFileCreated(file.FullName, false);
                }
            }
            catch 
            {
                Log.WriteLine(eLog.Error, "Included Files Watcher: Exception when scanning directories");
                lostFilesHandler.CloseProjectWithErrorMessageBox();
            }
        }
        #endregion

        // Given a path to a script, return the ID of the GMIncludedFile object attached.
        static public GMIncludedFile GetIncludedFileId(string _path)
        {
            GMIncludedFile file;
            _path = FileIO.ResourceReferencePath(_path);
            mFileRefs.TryGetValue(_path, out file);
            return file;
        }
    }
}
