/*
 * Wraps a FileSystemWatcher so that its callbacks, which run on watcher threads, only queue raw
 * notifications under a lock, and the public events fire later when the owner calls Tick. Start
 * creates a watcher over a directory tree, hooks its five raw notifications into the WatcherEvents
 * queue, and can optionally report every existing file through OnFileCreated straight away. Tick
 * drains that queue into TickEvents and dispatches each entry. While doing so it drops paths
 * ending in ".new" and merges a delete that is directly followed by a create into one modified or
 * renamed event. Stop disables and disposes the watcher, and Start calls it itself when a watcher
 * already exists.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// FileSystemWatcher that tries to smooth out various issues with the hardware one.
    /// Duplicated events, missed events, etc.
    /// </summary>
    public class FileWatcher
    {
        // File system watcher for the watched path
        private FileSystemWatcher mFileWatcher = null;
        /// <summary>
        /// Root directory given to Start, kept so the optional initial scan walks the same tree the
        /// watcher covers.
        /// </summary>
        private string mWatchedPath = string.Empty;

        /// <summary>
        /// One captured notification. mData holds "path" for created, modified and deleted, "from"
        /// and "to" for renamed, and "message" for errors, and Tick reads exactly those keys per
        /// type.
        /// </summary>
        private class WatcherEvent
        {
            public enum EventType { Created, Modified, Renamed, Deleted, Error }
            public EventType mType;
            public Dictionary<string, string> mData;

            public WatcherEvent(EventType _type, Dictionary<string, string> _data)
            {
                mType = _type;
                mData = _data;
            }
        }

        /// <summary>
        /// WatcherEvents is written by watcher threads and always accessed under its own lock.
        /// TickEvents is only used inside Tick, so subscriber callbacks run without holding the
        /// lock the watcher threads need.
        /// </summary>
        private readonly Queue<WatcherEvent> WatcherEvents = new Queue<WatcherEvent>();
        private readonly Queue<WatcherEvent> TickEvents = new Queue<WatcherEvent>();

        /// <summary>
        /// These events are raised on whichever thread calls Tick, or on the thread calling Start
        /// for the initial scan, never on a watcher thread.
        /// </summary>
        public delegate void FileCreatedDelegate(string _path);
        public event FileCreatedDelegate OnFileCreated;

        public delegate void FileDeletedDelegate(string _path);
        public event FileDeletedDelegate OnFileDeleted;

        public delegate void FileRenamedDelegate(string _from, string _to);
        public event FileRenamedDelegate OnFileRenamed;

        public delegate void FileErrorDelagate(string _message);
        public event FileErrorDelagate OnFileError;

        public delegate void FileModifiedDelegate(string _path);
        public event FileModifiedDelegate OnFileModified;

        public void Start(string _path, bool _initialScan = false)
        {
            // The path is stored before the old watcher is stopped. Stop does not clear the
            // queues, so events already captured from a previous watcher are still dispatched by
            // the next Tick.
            mWatchedPath = _path;
            if (mFileWatcher != null)
            {
                Stop();
            }

            // The FileSystemWatcher constructor throws for a path that does not exist, so Start
            // needs an existing directory.
            mFileWatcher = new FileSystemWatcher(mWatchedPath);

            // Hook up handlers.
            mFileWatcher.Created += (object _o, FileSystemEventArgs _e) =>
            {
                // Each handler only builds a WatcherEvent and enqueues it under the lock; no
                // subscriber code runs here.
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Created, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            };
            mFileWatcher.Changed += (object _o, FileSystemEventArgs _e) =>
            {
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Modified, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            };
            mFileWatcher.Deleted += (object _o, FileSystemEventArgs _e) =>
            {
                lock (WatcherEvents)
                {
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Deleted, new Dictionary<string, string>() { { "path", _e.FullPath } }));
                }
            };
            mFileWatcher.Renamed += (object _o, RenamedEventArgs _e) =>
            {
                lock (WatcherEvents)
                {
                    // A rename keeps both full paths so Tick can filter either side on the ".new"
                    // suffix.
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Renamed, new Dictionary<string, string>() { { "from", _e.OldFullPath }, { "to", _e.FullPath } }));
                }
            };
            mFileWatcher.Error += (object _o, ErrorEventArgs _e) =>
            {
                lock (WatcherEvents)
                {
                    // Only the exception's message is kept, so subscribers of OnFileError get
                    // text, not the exception object.
                    WatcherEvents.Enqueue(new WatcherEvent(WatcherEvent.EventType.Error, new Dictionary<string, string>() { { "message", _e.GetException().Message } }));
                }
            };

            // Watch the whole tree.
            mFileWatcher.IncludeSubdirectories = true;
            // Begin watching.
            mFileWatcher.EnableRaisingEvents = true;

            // Optionally, scan everything under the path.
            if (_initialScan)
            {
                // The scan runs synchronously after raising is enabled, so its OnFileCreated calls
                // happen during Start, before any Tick. Files created meanwhile also arrive later
                // as queued Created events. Unlike Tick, the scan applies no ".new" filter.
                DirectoryInfo dirInfo = new DirectoryInfo(mWatchedPath);
                DoDirectoryScan(dirInfo);
            }
        }

        /// <summary>
        /// Public method for pumping && consolidating events. Call regularly.
        /// </summary>
        public void Tick()
        {
            // Consolidate events, i.e. move it to another queue to stop the borks
            lock (WatcherEvents)
            {
                // The whole pending batch is moved in one locked step, so watcher threads are
                // blocked only for the transfer and not while subscribers run.
                while (0 < WatcherEvents.Count)
                {
                    TickEvents.Enqueue(WatcherEvents.Dequeue());
                }
            }

            // Process events!
            lock (TickEvents)
            {
                // This lock serialises concurrent Tick calls so each queued event is dispatched
                // once.
                while (0 < TickEvents.Count)
                {
                    WatcherEvent ev = TickEvents.Dequeue();
                    switch (ev.mType)
                    {
                        // Example: a Created for "level.json.new" is dropped, while one for
                        // "level.json" raises OnFileCreated("level.json").
                        case WatcherEvent.EventType.Created:
                            // New file SAVE REPLACEMENT BEHAVIOUR
                            if (!ev.mData["path"].EndsWith(".new"))
                            {
                                OnFileCreated?.Invoke(ev.mData["path"]);
                            }
                            break;

                        case WatcherEvent.EventType.Modified:
                            // Ignore `.new` files for SAVE SAFETY BEHAVIOUR
                            if (!ev.mData["path"].EndsWith(".new"))
                            {
                                OnFileModified?.Invoke(ev.mData["path"]);
                            }
                            break;

                        // Pairing looks only one entry ahead and only at a Created, and that
                        // create is consumed either way. Example: Deleted "a.txt" then Created
                        // "a.txt" gives one OnFileModified("a.txt"). Deleted "a.txt" then Created
                        // "b.txt" gives OnFileRenamed("a.txt", "b.txt"). The ".new" filter applies
                        // only to an unpaired delete.
                        case WatcherEvent.EventType.Deleted:
                            // Check if the next event is a create with the same name, in which case call a modified event!
                            if ((0 < TickEvents.Count) && (WatcherEvent.EventType.Created == TickEvents.Peek().mType))
                            {
                                WatcherEvent nextEvent = TickEvents.Dequeue();
                                if (ev.mData["path"] == nextEvent.mData["path"])
                                {
                                    OnFileModified?.Invoke(ev.mData["path"]);
                                }
                                else
                                {
                                    OnFileRenamed?.Invoke(ev.mData["path"], nextEvent.mData["path"]);
                                }
                            }
                            else
                            {
                                // Ignore `.new` files for SAVE SAFETY BEHAVIOUR
                                // 99% sure that the System.IO event thing is 'kinda' dumb and writes the tmpfile -> delete orig -> rename tmp
                                // so we can ignore everything but the modified event
                                if (!ev.mData["path"].EndsWith(".new"))
                                {
                                    OnFileDeleted?.Invoke(ev.mData["path"]);
                                }
                            }
                            break;

                        // A rename is dropped when either side ends in ".new". A temp file "x.new"
                        // renamed to "x" therefore raises no rename event.
                        case WatcherEvent.EventType.Renamed:
                            // Ignore `.new` files for SAVE SAFETY BEHAVIOUR
                            if (!ev.mData["from"].EndsWith(".new") && !ev.mData["to"].EndsWith(".new"))
                            {
                                OnFileRenamed?.Invoke(ev.mData["from"], ev.mData["to"]);
                            }
                            break;

                        case WatcherEvent.EventType.Error:
                            // Errors are forwarded without filtering or merging.
                            OnFileError?.Invoke(ev.mData["message"]);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Calling this with no active watcher does nothing. Pending queued events are kept and
        /// still dispatched by a later Tick.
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

        /// <summary>
        /// Recursive directory scan.
        /// </summary>
        private void DoDirectoryScan(DirectoryInfo _dir)
        {
            // Subdirectories are recursed into before the current directory's files are reported,
            // so files in deeper folders come first. Without an OnFileCreated subscriber the tree
            // is still walked, but nothing is reported.
            foreach (DirectoryInfo child in _dir.GetDirectories())
            {
                DoDirectoryScan(child);
            }

            if (OnFileCreated != null)
            {
                foreach (FileInfo file in _dir.GetFiles())
                {
                    OnFileCreated(file.FullName);
                }
            }
        }
    }
}
