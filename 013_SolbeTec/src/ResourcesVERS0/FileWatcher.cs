/*
 * Watches a directory tree for file changes and hands them to listeners on the caller's thread. A
 * FileSystemWatcher's callbacks only add raw events to a locked queue. Tick, called repeatedly by
 * the owner, drains that queue and raises the public events. On the way, paths ending in ".new"
 * are filtered out, and a delete followed at once by a create is merged into a modify (same path)
 * or a rename (different path). Start must run before Tick delivers anything. An optional initial
 * scan reports existing files as created during Start itself.
 */
using System.Diagnostics;

namespace SolbeTec.Resources;

public class FileWatcher
{
    public delegate void FileCreatedDelegate(string _path);

    public delegate void FileModifiedDelegate(string _path);

    public delegate void FileRenamedDelegate(string _from, string _to);

    public delegate void FileDeletedDelegate(string _path);

    public delegate void FileErrorDelagate(string _message);
    
    public event FileCreatedDelegate? OnFileCreated;

    public event FileModifiedDelegate? OnFileModified;

    public event FileRenamedDelegate? OnFileRenamed;

    public event FileDeletedDelegate? OnFileDeleted;

    public event FileErrorDelagate? OnFileError;

    /// <summary>
    /// Calling Start again disposes the previous watcher first. Events that watcher already queued
    /// stay in WatcherEvents and still come out on the next Tick.
    /// </summary>
    public void Start(string _path, bool _initialScan = false)
    {
        mWatchedPath = _path;

        if (mFileWatcher != null)
        {
            Stop();
        }
        
        mFileWatcher = new(mWatchedPath);
        // FileSystemWatcher raises these handlers on its own worker threads, so each one only
        // enqueues under the WatcherEvents lock. Listeners are never called from here.
        mFileWatcher.Created += (_o, _e) =>
        {
            lock (WatcherEvents)
            {
                WatcherEvents.Enqueue(new(
                    WatcherEvent.EventType.Created,
                    new Dictionary<string, string>
                    {
                        ["path"] = _e.FullPath
                    }
                ));
            }
        };
        mFileWatcher.Changed += (_o, _e) =>
        {
            lock (WatcherEvents)
            {
                WatcherEvents.Enqueue(new(
                    WatcherEvent.EventType.Modified,
                    new Dictionary<string, string>
                    {
                        ["path"] = _e.FullPath
                    }
                ));
            }
        };
        mFileWatcher.Deleted += (_o, _e) =>
        {
            lock (WatcherEvents)
            {
                WatcherEvents.Enqueue(new(
                    WatcherEvent.EventType.Deleted,
                    new Dictionary<string, string>
                    {
                        ["path"] = _e.FullPath
                    }
                ));
            }
        };
        mFileWatcher.Renamed += (_o, _e) =>
        {
            lock (WatcherEvents)
            {
                WatcherEvents.Enqueue(new(
                    WatcherEvent.EventType.Renamed,
                    new Dictionary<string, string>
                    {
                        ["from"] = _e.OldFullPath,
                        ["to"] = _e.FullPath
                    }
                ));
            }
        };
        // Only the exception's message is kept. The exception object itself is not passed on to
        // OnFileError.
        mFileWatcher.Error += (_o, _e) =>
        {
            lock (WatcherEvents)
            {
                WatcherEvents.Enqueue(new WatcherEvent(
                    WatcherEvent.EventType.Error,
                    new Dictionary<string, string>
                    {
                        ["message"] = _e.GetException().Message
                    }));
            }
        };
        
        // Events are enabled only after every handler is attached, so nothing can be raised into a
        // half-wired watcher.
        mFileWatcher.IncludeSubdirectories = true;
        mFileWatcher.EnableRaisingEvents = true;
        
        // The scan calls OnFileCreated directly, not through the queue, and runs after events are
        // enabled. A file created during the scan can therefore be reported both here and by a
        // later Tick.
        if (_initialScan)
        {
            DirectoryInfo rootDir = new(mWatchedPath);
            DoDirectoryScan(rootDir);
        }
    }

    /// <summary>
    /// Everything queued is first moved to TickEvents while holding the watcher lock. That lock is
    /// held only for the move, and listeners run afterwards without blocking the watcher threads.
    /// </summary>
    public void Tick()
    {
        lock (WatcherEvents)
        {
            while (0 < WatcherEvents.Count)
            {
                TickEvents.Enqueue(WatcherEvents.Dequeue());
            }
        }

        lock (TickEvents)
        {
            while (0 < TickEvents.Count)
            {
                WatcherEvent currentEvent = TickEvents.Dequeue();
                switch (currentEvent.mType)
                {
                    case WatcherEvent.EventType.Created:
                        // Paths ending in ".new" are dropped for creates, modifies, plain deletes
                        // and renames. They are not dropped when a delete is merged with the
                        // create that follows it.
                        if (!currentEvent.mData["path"].EndsWith(".new"))
                        {
                            OnFileCreated?.Invoke(currentEvent.mData["path"]);
                        }
                        break;

                    case WatcherEvent.EventType.Modified:
                        if (!currentEvent.mData["path"].EndsWith(".new"))
                        {
                            OnFileModified?.Invoke(currentEvent.mData["path"]);
                        }
                        break;
                    
                    case WatcherEvent.EventType.Deleted:
                        // Only the very next queued event is checked. For example, Deleted "a.txt"
                        // then Created "a.txt" raises OnFileModified("a.txt"). Deleted "a.txt"
                        // then Created "b.txt" raises OnFileRenamed("a.txt", "b.txt"). In both
                        // cases the create is consumed and never raises OnFileCreated.
                        if (0 < TickEvents.Count && TickEvents.Peek().mType == WatcherEvent.EventType.Created)
                        {
                            WatcherEvent addEvent = TickEvents.Dequeue();
                            if (currentEvent.mData["path"] == addEvent.mData["path"])
                            {
                                // This is a modify event!
                                OnFileModified?.Invoke(currentEvent.mData["path"]);
                            }
                            else
                            {
                                // This is a real rename event!
                                OnFileRenamed?.Invoke(currentEvent.mData["path"], addEvent.mData["path"]);
                            }
                        }
                        else if (!currentEvent.mData["path"].EndsWith(".new")) 
                        {
                            OnFileDeleted?.Invoke(currentEvent.mData["path"]);
                        }
                        break;
                    
                    case WatcherEvent.EventType.Renamed:
                        // A native rename is dropped if either its old or its new path ends in
                        // ".new".
                        if (!currentEvent.mData["from"].EndsWith(".new") && !currentEvent.mData["to"].EndsWith(".new"))
                        {
                            OnFileRenamed?.Invoke(currentEvent.mData["from"], currentEvent.mData["to"]);
                        }
                        break;
                    
                    case WatcherEvent.EventType.Error:
                        OnFileError?.Invoke(currentEvent.mData["message"]);
                        break;
                    
                    default:
                        // Reached only for a value outside the five EventType members.
                        Debug.Assert(false);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no watcher exists. Event raising is switched off before Dispose so that no
    /// new events get queued, and the field is cleared so Start can create a fresh watcher.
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
    /// Walks depth-first, so files in subdirectories are reported before the files of the directory
    /// above them. When nothing is subscribed to OnFileCreated, files are not listed at all, though
    /// subdirectories are still walked.
    /// </summary>
    private void DoDirectoryScan(DirectoryInfo _dir)
    {
        foreach (var childDir in _dir.GetDirectories())
        {
            DoDirectoryScan(childDir);
        }

        if (OnFileCreated != null)
        {
            foreach (var file in _dir.GetFiles())
            {
                OnFileCreated?.Invoke(file.FullName);
            }
        }
    }
    
    
    /// <summary>
    /// Holds one queued event. Created, Modified and Deleted use the key "path", Renamed uses
    /// "from" and "to", and Error uses "message"; Tick reads exactly these keys.
    /// </summary>
    private class WatcherEvent(WatcherEvent.EventType _type, Dictionary<string, string> _data)
    {
        public enum EventType
        {
            Created,
            Modified,
            Renamed,
            Deleted,
            Error
        }
        
        public EventType mType = _type;
        public Dictionary<string, string> mData = _data;
    }
    
    private string mWatchedPath = string.Empty;
    
    private FileSystemWatcher? mFileWatcher;

    /// <summary>
    /// Shared between the watcher threads and Tick, and accessed only under its own lock.
    /// </summary>
    private readonly Queue<WatcherEvent> WatcherEvents = new();    
    
    /// <summary>
    /// Filled and emptied only inside Tick. Keeping it separate lets the delete/create merge peek
    /// at the next event.
    /// </summary>
    private readonly Queue<WatcherEvent> TickEvents = new();
}
