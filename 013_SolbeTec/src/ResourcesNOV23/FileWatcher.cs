/*
 * Wraps FileSystemWatcher so that change notifications reach subscribers on the thread that calls
 * Tick instead of on the watcher's own threads. Start creates a watcher over a folder and its
 * subfolders, and its handlers only queue events under a lock. Tick drains that queue into a
 * second one and raises OnFileCreated, OnFileModified, OnFileRenamed, OnFileDeleted or OnFileError
 * for each entry. While dispatching, a deletion followed at once by a creation is merged into one
 * modify or rename, and most paths ending in ".new" are filtered out. The expected order is Start,
 * then Tick repeatedly, then Stop.
 */
using System.IO;
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{
    public class FileWatcher
    {
        public delegate void FileCreatedDelegate(string _path);
        public event FileCreatedDelegate OnFileCreated;

        public delegate void FileModifiedDelegate(string _path);
        public event FileModifiedDelegate OnFileModified;

        public delegate void FileRenamedDelegate(string _from, string _to);
        public event FileRenamedDelegate OnFileRenamed;

        public delegate void FileDeletedDelegate(string _path);
        public event FileDeletedDelegate OnFileDeleted;

        public delegate void FileErrorDelagate(string _message);
        public event FileErrorDelagate OnFileError;

        /// <summary>
        /// Calling Start again disposes the previous watcher first, but events it already queued
        /// are not cleared and will still be delivered by the next Tick.
        /// </summary>
        public void Start(string _path, bool _initialScan = false)
        {
            mWatchedPath = _path;

            if (mFileWatcher != null)
            {
                Stop();
            }

            mFileWatcher = new FileSystemWatcher(mWatchedPath);

            // Add event handlers.
            mFileWatcher.Created += new FileSystemEventHandler((_o, _e) =>
            {
                lock (WatcherEvents)
                {
                    // Watcher handlers run on background threads, so they only enqueue under the
                    // lock and leave the callbacks to Tick.
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Created, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            });

            mFileWatcher.Changed += new FileSystemEventHandler((_o, _e) =>
            {
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Modified, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            });

            mFileWatcher.Deleted += new FileSystemEventHandler((_o, _e) =>
            {
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Deleted, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            });

            mFileWatcher.Renamed += new RenamedEventHandler((_o, _e) =>
            {
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Renamed, new Dictionary<string, string>() { { "from", _e.OldFullPath }, { "to", _e.FullPath } }));
                }
            });

            mFileWatcher.Error += new ErrorEventHandler((_o, _e) =>
            {
                lock (WatcherEvents)
                {
                    // Only the exception's message is kept.
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Error, new Dictionary<string, string>() { { "message", _e.GetException().Message } }));
                }
            });

            // Monitor the directory and all subdirectories
            mFileWatcher.IncludeSubdirectories = true;
            // Begin watching.
            mFileWatcher.EnableRaisingEvents = true;

            // The scan runs after watching has started and calls OnFileCreated synchronously
            // inside Start, without the ".new" filter. A file created during the scan can
            // therefore be reported both by the scan and again by a later Tick.
            if (_initialScan)
            {
                DirectoryInfo _dir = new DirectoryInfo(mWatchedPath);
                DoDirectoryScan(_dir);
            }
        }

        public void Tick()
        {
            // Move watcher events onto our tick events list
            lock (WatcherEvents)
            {
                // Events are moved out under the WatcherEvents lock and dispatched after it is
                // released, so watcher threads are blocked only for the move and never while
                // subscriber callbacks run.
                while (WatcherEvents.Count > 0)
                {
                    TickEvents.Enqueue(WatcherEvents.Dequeue());
                }
            }

            // and call callbacks
            lock (TickEvents)
            {
                while (TickEvents.Count > 0)
                {
                    WatcherEvent _event = TickEvents.Dequeue();
                    switch (_event.mType)
                    {
                        case WatcherEvent.EventType.Created:
                            {
                                if (_event.mData["path"].EndsWith(".new") == false)
                                {
                                    OnFileCreated?.Invoke(_event.mData["path"]);
                                }
                            }
                            break;

                        case WatcherEvent.EventType.Modified:
                            {
                                if (_event.mData["path"].EndsWith(".new") == false)
                                {
                                    OnFileModified?.Invoke(_event.mData["path"]);
                                }
                            }
                            break;

                        case WatcherEvent.EventType.Deleted:
                            {
                                // If the next event is a creation event, then this was an editor write
                                if ((TickEvents.Count > 0) && (TickEvents.Peek().mType == WatcherEvent.EventType.Created))
                                {
                                    var _nextEvent = TickEvents.Dequeue();

                                    // If deleted and created at the same location, this was an edit
                                    if (_event.mData["path"] == _nextEvent.mData["path"])
                                    {
                                        OnFileModified?.Invoke(_event.mData["path"]);
                                    }
                                    // If the creation location here is different to the deletion location, this was a "Rename" of some kind
                                    else
                                    {
                                        OnFileRenamed?.Invoke(_event.mData["path"], _nextEvent.mData["path"]);
                                    }
                                }
                                // Otherwise, this was just a standard delete
                                else
                                {
                                    if (_event.mData["path"].EndsWith(".new") == false)
                                    {
                                        OnFileDeleted?.Invoke(_event.mData["path"]);
                                    }
                                }
                            }
                            break;

                        case WatcherEvent.EventType.Renamed:
                            {
                                // A rename with a ".new" name on either side raises nothing at
                                // all, so renaming x.txt.new to x.txt produces no event.
                                if ((_event.mData["from"].EndsWith(".new") == false) && (_event.mData["to"].EndsWith(".new") == false))
                                {
                                    OnFileRenamed?.Invoke(_event.mData["from"], _event.mData["to"]);
                                }
                            }
                            break;

                        case WatcherEvent.EventType.Error:
                            {
                                OnFileError?.Invoke(_event.mData["message"]);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Events already queued stay queued and are delivered if Tick is called later.
        /// </summary>
        public void Stop()
        {
            if (mFileWatcher != null)
            {
                mFileWatcher.EnableRaisingEvents = false;
                mFileWatcher.Dispose();
                mFileWatcher = null;
            }
        }

        private string mWatchedPath = string.Empty;
        private FileSystemWatcher mFileWatcher;
        /// <summary>
        /// Filled by watcher threads and emptied by Tick, and both sides lock on it.
        /// </summary>
        private readonly Queue<WatcherEvent> WatcherEvents = new Queue<WatcherEvent>();
        /// <summary>
        /// Touched only inside Tick, under its own lock.
        /// </summary>
        private readonly Queue<WatcherEvent> TickEvents = new Queue<WatcherEvent>();

        private class WatcherEvent
        {
            public enum EventType
            {
                Created,
                Modified,
                Renamed,
                Deleted,
                Error
            }

            public EventType mType;
            /// <summary>
            /// The keys depend on the type: "path" for Created, Modified and Deleted, "from" and
            /// "to" for Renamed, and "message" for Error.
            /// </summary>
            public Dictionary<string, string> mData;

            public WatcherEvent(EventType _type, Dictionary<string, string> _data)
            {
                mType = _type;
                mData = _data;
            }
        }

        /// <summary>
        /// Depth-first, so files inside subfolders are reported before the files that sit beside
        /// those subfolders.
        /// </summary>
        private void DoDirectoryScan(DirectoryInfo _dir)
        {
            DirectoryInfo[] _subDirs = _dir.GetDirectories();

            foreach (DirectoryInfo _subDir in _subDirs)
            {
                DoDirectoryScan(_subDir);
            }

            // With no subscribers the files are not listed, but the recursion above has still
            // walked the whole tree.
            if (OnFileCreated != null)
            {
                FileInfo[] _files = _dir.GetFiles();

                foreach (FileInfo _file in _files)
                {
                    OnFileCreated(_file.FullName);
                }
            }
        }
    }
}
