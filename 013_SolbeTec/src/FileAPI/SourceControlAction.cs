using System;
using System.Collections.Generic;
using System.IO;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;


namespace SolbeTec.FileAPI
{
    /// <summary>
    ///   A SourceControlAction object for performing shared file actions, like saving and moving files and folders.
    ///   If running in an environment where source control is enabled, then the modified files will be marked for
    ///   committing (add, commit and update should be performed at the end of an action requiring multiple file
    ///   operations).  If source control is not enabled, then the actions can be executed without marking for
    ///   committing.
    ///   
    ///   For actions being performed in the running game (like game saving) the actions must not be marked for
    ///   commit, otherwise the user will receive erroneous source-control dialog warnings.
    ///   
    ///   The action is queued for being executed on the main thread, so these are non-blocking calls.
    /// </summary>
    public class SourceControlAction
    {
        /// <summary>
        /// An exception that may get thrown when this feature is used incorrectly.
        /// </summary>
        public class SourceControlActionException : Exception
        {
            public SourceControlActionException(String _message)
                : base(string.Format("Error: {0}", _message))
            {
            }
        }

        public delegate void SourceControlActionComplete(String _description, object _userdata);
        public delegate void SourceControlActionError(String _description, object _userdata);

        /// <summary>
        /// The description of the source control action, as it will appear in the log.
        /// </summary>
        private String m_description;
        /// <summary>
        /// User data for the request, in case you need to do something when it finishes.
        /// </summary>
        private object m_userData;

        /// <summary>
        ///   List of file requests.  We can have a number of file requests happening at once depending on the action.
        /// </summary>
        private List<IFileRequest> m_requests = new List<IFileRequest>();

        /// <summary>
        ///   Whether End has been called.
        /// </summary>
        private bool m_ended = false;
        /// <summary>
        ///   Actions that have completed.
        /// </summary>
        private bool m_completed = false;
        /// <summary>
        ///   Waiting for requests to complete.
        /// </summary>
        private bool m_waiting = false;

        /// <summary>
        /// Determines whether the action has completed, and the result of doing so.
        /// </summary>
        /// 
        public bool Completed {
            // Completed only reports true once End has been called. Any attempt to set it before
            // End leaves it false.
            get { return m_completed && m_ended; }
            set { m_completed = m_ended && value; }
        }

        /// <summary>
        /// Determines whether the action completed successfully.
        /// </summary>
        public bool Succeeded {
            // m_success starts out true and Error is the only thing that clears it, so a single
            // failed request makes the whole action unsuccessful.
            get { return Completed && m_success; }
        }

        /// <summary>
        /// Determines whether there are queued actions still waiting to be processed.
        /// </summary>
        public bool HasRequests {
            // This counts queued actions that have not yet been dispatched. File requests that are
            // still running are tracked separately in m_requests.
            get { return m_actionrequests.Count > 0; }
        }

        /// <summary>
        /// The result of the call, to see if it succeeded or not.
        /// </summary>
        private bool m_success = true;

        /// <summary>
        /// OnComplete delegate function, called when the action and all requests have completed
        /// </summary>
        public WeakEvent<SourceControlActionComplete> OnCompleted = new WeakEvent<SourceControlActionComplete>();

        /// <summary>
        /// OnError delegate function, called when the action has completed and request(s) have encountered errors
        /// </summary>
        public WeakEvent<SourceControlActionError> OnError = new WeakEvent<SourceControlActionError>();

        /// <summary>
        ///   Source control actions that we can encounter.
        /// </summary>
        private enum eSourceControlAction
        {
            /// <summary>
            /// Invalid is the default Action on a new SourceControlRequest. ProcessRequests rejects
            /// it through its default case.
            /// </summary>
            Invalid = -1,
            WaitForPrevious,
            MoveDirectory,
            MoveFile,
            CopyFile,
            CopyDirectory,
            DeleteDirectory,
            DeleteFile,
            AddNewTextFile,
            AddDirectory,
            SaveTextFile,
            AddNewBinaryFile,
            SaveBinaryFile,
            SaveImageFile,
            AddToRepository,
            CreateRepository,
            DestroyRepository,
            CloneRepository,
            RemoveFromRepository,
            UpdateProject,
            Status,
            ShowLog,
            Commit,
            UseTheirs,
            UseOurs,
            Merge,
            FinaliseMerge,
            Diff,
            RevertPaths,
            RevertRevision
        }

        /// <summary>
        /// Queue of actions to perform.
        /// </summary>
        private Queue<SourceControlRequest> m_actionrequests = new Queue<SourceControlRequest>();

        /// <summary>
        /// This is one queued step: the action kind, its positional Args (whose order must match
        /// the casts in ProcessRequests), and an optional callback run when the file operation
        /// succeeds.
        /// </summary>
        private class SourceControlRequest
        {
            public delegate void RequestComplete();
            public RequestComplete OnComplete;
            public object[] Args;
            public eSourceControlAction Action = eSourceControlAction.Invalid;
        }

        /// <summary>
        ///   Constructor for the SourceControlAction class.
        /// </summary>
        /// <param name="_description">Description of the action that will appear in debug logs.</param>
        /// <param name="_userdata">user data the user has given for the complete callback</param>
        public SourceControlAction(String _description, object _userdata = null)
        {
            m_description = _description;
            m_userData = _userdata;
        }

        /// <summary>
        ///   Call end once you have finished your file operations.  When you call this, all of the file operations that
        ///   you have queued will be performed, and onComplete will be called when they have all completed.  A call to
        ///   End() must be made in order for the System.Action to return its final result.
        /// </summary>
        public void End(bool _block = true)
        {
            m_ended = true;
            // With nothing queued, OnCompleted is raised synchronously and Completed is never set.
            // OnError can never be raised on this path.
            if (m_actionrequests.Count==0) // only call when there are no requests
            {
                if (OnCompleted.HasListeners)
                {
                    // if there are no requests, we get to end without any awaits.
                    OnCompleted.Throw(m_description,m_userData);
                }
            }
            else
            {
                ProcessRequests();
                if (_block)
                {
                    // When blocking, this loop waits on each outstanding file request in turn.
                    // Finished, running inside the request callbacks, is expected to remove
                    // entries from m_requests; otherwise the loop would never advance. A null
                    // entry is removed here directly, because waiting on it is impossible.
                    while (m_requests.Count > 0)
                    {
                        var request = m_requests[0];
                        if (request == null)
                        {
                            // The same lock on m_requests is taken in Finished, so removal is
                            // serialised with the callbacks.
                            lock(m_requests)
                                m_requests.Remove(request);
                        }
                        else
                        {
                            request.wait();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Every action that runs through QueueNext is AddToRepository, so this early return always
        /// fires and the follow-up request is dropped before it reaches the queue.
        /// </summary>
        private  void QueueNext(SourceControlRequest _request)
        {
            if (_request.Action == eSourceControlAction.AddToRepository) return;

            // The rest of this method splices the new request in front of any requests still
            // pending: the queue is drained into a temporary one, the new request goes in first,
            // and the old order is put back behind it. For example, with [C, D] pending, queuing X
            // gives [X, C, D].
            var prev = new Queue<SourceControlRequest>();
            while(0<m_actionrequests.Count)
            {
                prev.Enqueue(m_actionrequests.Dequeue());
            }
            // If a WaitForPrevious is holding up processing, a fresh WaitForPrevious goes in front
            // of the new request. That way the new request still cannot run until the outstanding
            // file requests have finished.
            if (m_waiting)
            {
                m_actionrequests.Enqueue(new SourceControlRequest {Action = eSourceControlAction.WaitForPrevious});
            }
            m_actionrequests.Enqueue(_request);
            while (0 < prev.Count)
            {
                m_actionrequests.Enqueue(prev.Dequeue());
            }
            // Processing restarts straight away because this is called from a request's completion
            // callback, after End has already drained the queue once.
            ProcessRequests();
        }

        /// <summary>
        ///   Queue an action that will create a new text file with the specified contents.
        /// </summary>
        /// <param name="_filepath">Path of the file that will be created.</param>
        /// <param name="_contents">Starting contents of the text file that will be created.</param>
        public void AddNewTextFile(String _filepath, String _contents)
        {
            if (m_ended)
            {
                // Queuing after End is refused, because End has already dispatched the queue and
                // decided completion.
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            // The path is expanded and normalised when the step is queued rather than when it
            // runs, so macro values are captured at this point.
            _filepath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_filepath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 OnComplete = () => QueueNext(new SourceControlRequest{ Action = eSourceControlAction.AddToRepository, Args = new object[]{new List<string>(new[]{_filepath}) } }),
                 Action = eSourceControlAction.AddNewTextFile,
                 Args = new object[] { _filepath, _contents }
            });
        }

        /// <summary>
        ///   Queue an action that will create a directory.
        /// </summary>
        /// <param name="_directorypath">Path of the directory that will be created.</param>
        public void AddDirectory(String _directorypath)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _directorypath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_directorypath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 OnComplete = () => QueueNext(new SourceControlRequest { Action = eSourceControlAction.AddToRepository, Args = new object[] { new List<string>(new[] { _directorypath }) } }),
                 Action = eSourceControlAction.AddDirectory,
                 Args = new object[] { _directorypath }
            });
        }

        /// <summary>
        ///   Queue an action that will save a textfile with the specified contents.
        /// </summary>
        /// <param name="_filepath">Path of the text file that will be written to.</param>
        /// <param name="_contents">Contents that will be written to the text file.</param>
        public void SaveTextFile(String _filepath, String _contents)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _filepath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_filepath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 OnComplete = () => QueueNext(new SourceControlRequest { Action = eSourceControlAction.AddToRepository, Args = new object[] { new List<string>(new[] { _filepath }) } }),
                 Action = eSourceControlAction.SaveTextFile,
                 Args = new object[] { _filepath, _contents }
            });
        }

        /// <summary>
        /// Queue an action that will create a new binary file with the specified contents.
        /// </summary>
        /// <param name="_filepath">Path to the file that will be created.</param>
        /// <param name="_contents">Starting contents of the binary file that will be created.</param>
        public void AddNewBinaryFile(String _filepath, Byte[] _contents)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _filepath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_filepath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 OnComplete = () => QueueNext(new SourceControlRequest { Action = eSourceControlAction.AddToRepository, Args = new object[] { new List<string>(new[] { _filepath }) } }),
                 Action = eSourceControlAction.AddNewBinaryFile,
                 Args = new object[] { _filepath, _contents }
            });
        }

        /// <summary>
        ///   Queue an action that will save a binary file with the specified contents.
        /// </summary>
        /// <param name="_filepath">Path of the binary file that will be written to.</param>
        /// <param name="_contents">Contents that will be written to the binary file.</param>
        public void SaveBinaryFile(String _filepath, Byte[] _contents)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _filepath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_filepath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 OnComplete = () => QueueNext(new SourceControlRequest { Action = eSourceControlAction.AddToRepository, Args = new object[] { new List<string>(new[] { _filepath }) } }),
                 Action = eSourceControlAction.SaveBinaryFile,
                 Args = new object[] { _filepath, _contents }
            });
        }

        /// <summary>
        ///   Queue an action that will move a directory from one location to another.
        /// </summary>
        /// <param name="_originalpath">Path of the directory that needs moving.</param>
        /// <param name="_newpath">Path that the directory will be moved to.</param>
        public void MoveDirectory(String _originalpath, String _newpath)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _originalpath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_originalpath));
            _newpath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_newpath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.MoveDirectory,
                 Args = new object[] { _originalpath, _newpath }
            });
        }

        /// <summary>
        ///   Queue an action that will move a file on disk.
        /// </summary>
        /// <param name="_originalpath">Path of the file that needs moving.</param>
        /// <param name="_newpath">Path that the file will be moved to.</param>
        /// <param name="_checkExists">If true will check if the file exists before moving, otherwise we put our faith in the user</param>
        public void MoveFile(String _originalpath, String _newpath, bool _checkExists = false)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _originalpath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_originalpath));
            _newpath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_newpath));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.MoveFile,
                 Args = new object[] { _originalpath, _newpath,_checkExists }
            });
        }

        /// <summary>Queues the image's file in the format (as SaveBinaryFile does its bytes).</summary>
        public void SaveImageFile(String _path, ImageFile _image, ImageFormat _format)
        {
            SaveBinaryFile(_path, _image.GetBinaryFile(_format));
        }

        public void CopyFile(String _copyFrom, String _copyTo)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _copyFrom = FileSystem.PlatformSafePath(MacroExpansion.Expand(_copyFrom));
            _copyTo = FileSystem.PlatformSafePath(MacroExpansion.Expand(_copyTo));

            // Copying a file onto itself is skipped, and the comparison ignores case. Nothing is
            // queued, so no callback follows from this call.
            if (string.Equals(_copyFrom,_copyTo,StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.CopyFile,
                 Args = new object[] { _copyFrom, _copyTo }
            });
        }

        public void CopyDirectory(String _copyFrom, String _copyTo)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _copyFrom = FileSystem.PlatformSafePath(MacroExpansion.Expand(_copyFrom));
            _copyTo   = FileSystem.PlatformSafePath(MacroExpansion.Expand(_copyTo));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.CopyDirectory, 
                 Args = new object[] { _copyFrom, _copyTo }
            });
        }

        /// <summary>
        ///   Queue an action that will delete a directory from disk.
        /// </summary>
        /// <param name="_path">Path of the directory that will be deleted.</param>
        public void DeleteDirectory(String _path)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _path = FileSystem.PlatformSafePath(MacroExpansion.Expand(_path));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.DeleteDirectory, 
                 Args = new object[] { _path }
            });
        }

        /// <summary>
        ///   Queue an action that will delete a file from disk.
        /// </summary>
        /// <param name="_filename">Path of the file to be deleted.</param>
        public void DeleteFile(String _filename)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _filename = FileSystem.PlatformSafePath(MacroExpansion.Expand(_filename));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.DeleteFile, 
                 Args = new object[] { _filename }
            });
        }

        /// <summary>
        ///   Queue an action that will wait for previous queueud requests to complete before continuing
        /// </summary>
        public void WaitForPrevious()
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.WaitForPrevious
            });
        }


        /// <summary>
        ///   Queue an action that will create a source control repository.
        /// </summary>
        /// <param name="_path">Path of the repository that will be created.</param>
        public void CreateRepository(String _path)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _path = FileSystem.PlatformSafePath(MacroExpansion.Expand(_path));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.CreateRepository, 
                 Args = new object[] { _path }
            });
        }

        /// <summary>
        ///   Queue an action that will destroy a source control repository.
        /// </summary>
        /// <param name="_path">Path of the repository that will be destroyed.</param>
        public void DestroyRepository(String _path)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _path = FileSystem.PlatformSafePath(MacroExpansion.Expand(_path));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.DestroyRepository, 
                 Args = new object[] { _path }
            });
        }

        /// <summary>
        ///   Queue an action that will clone an existing source control repository.
        /// </summary>
        /// <param name="_url">URL of the existing repository that needs cloning.</param>
        /// <param name="_path">Path of the new repository that will be cloned to.</param>
        public void CloneRepository(String _url, String _path)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            _path = FileSystem.PlatformSafePath(MacroExpansion.Expand(_path));
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                 Action = eSourceControlAction.CloneRepository, 
                 Args = new object[] { _url, _path }
            });
        }

        /// <summary>
        ///   Queue an action that will display the source control status for specified directorys.
        /// </summary>
        public void Status(List<String> _paths)
        {
            // Status, ShowLog, Commit and the other source-control methods below take their
            // arguments as given, without macro expansion or path normalisation.
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.Status,
                Args = new object[] {_paths}
            });
        }

        /// <summary>
        ///   Queue an action that will display the source control log for the current project.
        /// </summary>
        public void ShowLog(String _rev)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.ShowLog,
                Args = new object[] { _rev}
            });
        }

        /// <summary>
        ///   Queue an action that will commit changes to source control.
        /// </summary>
        /// <param name="_message">Message to leave when committing this changeset.  May be an empty string.</param>
        public void Commit(String _message)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.Commit,
                Args = new object[] { _message }
            });
        }

        /// <summary>
        ///   Queue an action that will revert local changes to a file to use the currently committed data
        /// </summary>
        /// <param name="filename"></param>
        public void UseTheirs(String filename)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.UseTheirs,
                Args = new object[] { filename }
            });
        }

        /// <summary>
        ///   Queue an action that will revert online changes to a file to use the local data, forcing you to commit
        /// </summary>
        /// <param name="filename"></param>
        public void UseOurs(String filename)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.UseOurs,
                Args = new object[] { filename }
            });
        }

        /// <summary>
        ///   Queue an action that will merge two text files, and mark it as a conflicted merge
        /// </summary>
        /// <param name="filename"></param>
        public void Merge(String filename)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.Merge,
                Args = new object[] { filename }
            });
        }

        /// <summary>
        ///   Queue an action that will clear the conflicted merge commit away and commit the merged file to the system
        /// </summary>
        public void FinaliseMerge()
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.FinaliseMerge,
                Args = new object[] {}
            });
        }

        public void Diff(String filename, string currentCommit = null)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.Diff,
                Args = new object[] { filename, currentCommit }
            });
        }

        /// <summary>
        ///   Queue an action that will remove a file from the project.  If the file is not marked as added, it will not be
        ///   removed from source control (but will delete locally)
        /// </summary>
        /// <param name="paths">Path to the file to be removed from the repository</param>
        public void RemoveFromRepository(List<String> paths)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.RemoveFromRepository,
                Args = new object[] { paths }
            });
        }

        public void RevertPaths(List<String> _paths)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.RevertPaths,
                Args = new object[] { _paths }
            });
        }

        public void RevertRevision(String _revision,List<String> _paths)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.RevertRevision,
                Args = new object[] { _revision,_paths }
            });
        }

        /// <summary>
        ///   Queue an action that will add a source file to the project.  Note that if the file is already in sourc
        ///   control, nothing will happen.
        /// </summary>
        /// <param name="_paths">Path to the file to be added to the project.</param>
        public void AddToRepository(List<String> _paths)
        {
            if (m_ended)
            {
                throw new SourceControlActionException(Language.GetString("SourceControl_ActionEnded", m_description));
            }
            m_actionrequests.Enqueue(new SourceControlRequest
            {
                Action = eSourceControlAction.AddToRepository,
                Args = new object[] { _paths }
            });
        }

        /// <summary>
        /// This method drains the action queue in order and starts each file operation, and those
        /// operations then complete asynchronously. WaitForPrevious is the only way to pause. It
        /// stops the loop while file requests are outstanding, and Finished calls this method again
        /// once m_requests empties. Any action value without a case throws, and that includes
        /// Invalid.
        /// </summary>
        private void ProcessRequests()
        {
            while (m_actionrequests.Count > 0)
            {
                var _request = m_actionrequests.Dequeue();
                switch (_request.Action)
                {
                    // The WaitForPrevious request has already been dequeued by the time this
                    // returns. If m_waiting was already set by an earlier wait, the loop stops
                    // here even when m_requests is empty.
                    case eSourceControlAction.WaitForPrevious:
	                    // A wait only takes effect while file requests are still in flight. With
	                    // none pending it falls through and the loop carries on with the next
	                    // action.
	                    if (m_requests.Count > 0) 
                            m_waiting = true;
                        if (m_waiting)
                            return; // do nothing for now
                        break;
                    case eSourceControlAction.MoveDirectory:
                        {
                            Action_MoveDirectory(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.MoveFile:
                        {
                            // The third argument is read defensively, so a missing or non-bool
                            // value means the existence check is skipped.
                            var check = _request.Args.Length > 2 && _request.Args[2] is bool && (bool) _request.Args[2];

                            Action_MoveFile(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1], check);
                            break;
                        }

                    case eSourceControlAction.CopyFile:
                        {
                            Action_CopyFile(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.CopyDirectory:
                        {
                            Action_CopyDir(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.DeleteDirectory:
                        {
                            Action_DeleteDirectory(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.DeleteFile:
                        {
                            Action_DeleteFile(_request.OnComplete,(String)_request.Args[0]);
                            break;
                        }
                        
                    case eSourceControlAction.AddNewTextFile:
                        {
                            Action_AddNewTextFile(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }
                        
                    case eSourceControlAction.AddDirectory:
                        {
                            Action_AddDirectory(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }
                        
                    case eSourceControlAction.SaveTextFile:
                        {
                            Action_SaveTextFile(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.AddNewBinaryFile:
                        {
                            Action_AddNewBinaryFile(_request.OnComplete, (String)_request.Args[0], (Byte[])_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.SaveBinaryFile:
                        {
                            Action_SaveBinaryFile(_request.OnComplete, (String)_request.Args[0], (Byte[])_request.Args[1]);
                            break;
                        }

                    // SaveImageFile has no public method that queues it, and it does nothing here.
                    case eSourceControlAction.SaveImageFile:
                        break;

                    // This case and the other source-control cases below dispatch to Action_
                    // methods whose bodies are empty. They add nothing to m_requests, so they
                    // never reach Finished.
                    case eSourceControlAction.AddToRepository:
                        {
                            Action_AddToRepository(_request.OnComplete, (List<String>)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.CreateRepository:
                        {
                            Action_CreateRepository(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }
                        
                    case eSourceControlAction.DestroyRepository:
                        {
                            Action_DestroyRepository(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.CloneRepository:
                        {
                            Action_CloneRepository(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.RemoveFromRepository:
                        {
                            Action_RemoveFromRepository(_request.OnComplete, (List<String>)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.Status:
                        {
                            Action_Status(_request.OnComplete, (List<String>)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.ShowLog:
                        {
                            Action_ShowLog(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.Commit:
                        {
                            Action_Commit(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.UseTheirs:
                        {
                            Action_UseTheirs(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.UseOurs:
                        {
                            Action_UseOurs(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.Merge:
                        {
                            Action_Merge(_request.OnComplete, (String)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.FinaliseMerge:
                        {
                            Action_FinaliseMerge(_request.OnComplete);
                            break;
                        }

                    case eSourceControlAction.Diff:
                        {
                            Action_Diff(_request.OnComplete, (String)_request.Args[0], (String)_request.Args[1]);
                            break;
                        }

                    case eSourceControlAction.RevertPaths:
                        {
                            Action_RevertPaths(_request.OnComplete, (List<String>)_request.Args[0]);
                            break;
                        }

                    case eSourceControlAction.RevertRevision:
                        {
                            Action_RevertRevision(_request.OnComplete, (String)_request.Args[0], (List<String>)_request.Args[1]);
                            break;
                        }
                        
                    // Invalid, or any value with no case above, ends up here.
                    default:
                        throw new SourceControlActionException(Language.GetString("SourceControl_InvalidAction", m_description));
                }
            }
        }

        private void Action_AddNewTextFile(SourceControlRequest.RequestComplete _onComplete, String _filepath, String _contents)
        {
            IFileRequest fileGetReq = null;
            // The parent directory is created first, and the write only starts from inside its
            // success callback. The write request is added to m_requests before Finished removes
            // the directory request, so the count never reaches zero between the two steps and
            // completion cannot fire early.
            fileGetReq = FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_filepath), (_res, _userData) =>
            {
                IFileRequest writeReq = null;
                writeReq = FileSystem.WriteText(_filepath, _contents, (_res2, _userData2) =>
                {
                    // The completion callback runs before Finished, so anything it queues is in
                    // m_actionrequests before Finished checks whether the queue is empty.
                    if (_onComplete != null) _onComplete();
                    Finished(_res2, writeReq);
                }, (_err2, _msg2, _userData2) => Error(_err2, _msg2, writeReq), eFileMode.CreateNew);
                m_requests.Add(writeReq);
                Finished(_res, fileGetReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, fileGetReq));
            // fileGetReq is assigned before this Add. The callbacks capture the variable itself,
            // so they see the request even if they run later.
            m_requests.Add(fileGetReq);
        }

        private void Action_AddDirectory(SourceControlRequest.RequestComplete _onComplete, String _directorypath)
        {
            IFileRequest fileGetReq = null;
            fileGetReq = FileSystem.CreateDirectory(_directorypath, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, fileGetReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, fileGetReq));
            m_requests.Add(fileGetReq);
        }

        private void Action_SaveTextFile(SourceControlRequest.RequestComplete _onComplete, String _filepath, String _contents)
        {
            IFileRequest fileGetReq = null;
            fileGetReq = FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_filepath), (_res, _userData) =>
            {
                IFileRequest writeReq = null;
                writeReq = FileSystem.WriteText(_filepath, _contents, (_res2, _userData2) =>
                {
                    if (_onComplete != null) _onComplete();
                    Finished(_res2, writeReq);
                }, (_err2, _msg2, _userData2) => Error(_err2, _msg2, writeReq), eFileMode.Create);
                m_requests.Add(writeReq);
                Finished(_res, fileGetReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, fileGetReq));
            m_requests.Add(fileGetReq);
        }

        private void Action_AddNewBinaryFile(SourceControlRequest.RequestComplete _onComplete, String _filepath, Byte[] _contents)
        {
            IFileRequest fileGetReq = null;
            fileGetReq = FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_filepath), (_res, _userData) =>
            {
                IFileRequest writeReq = null;
                writeReq = FileSystem.WriteBinary(_filepath, _contents, (_res2, _userData2) =>
                {
                    if (_onComplete != null) _onComplete();
                    Finished(_res2, writeReq);
                }, (_err2, _msg2, _userData2) => Error(_err2, _msg2, writeReq), eFileMode.CreateNew);
                m_requests.Add(writeReq);
                Finished(_res, fileGetReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, fileGetReq));
            m_requests.Add(fileGetReq);
        }

        private void Action_SaveBinaryFile(SourceControlRequest.RequestComplete _onComplete, String _filepath, Byte[] _contents)
        {
            IFileRequest fileGetReq = null;
            fileGetReq = FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_filepath), (_res, _userData) =>
            {
                IFileRequest writeReq = null;
                writeReq = FileSystem.WriteBinary(_filepath, _contents, (_res2, _userData2) =>
                {
                    if (_onComplete != null) _onComplete();
                    Finished(_res2, writeReq);
                }, (_err2, _msg2, _userData2) => Error(_err2, _msg2, writeReq), eFileMode.Create);
                m_requests.Add(writeReq);
                Finished(_res, fileGetReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, fileGetReq));
            m_requests.Add(fileGetReq);
        }

        private void Action_MoveDirectory(SourceControlRequest.RequestComplete _onComplete,String _originalpath, String _newpath)
        {
            IFileRequest moveDirReq = null;
            moveDirReq = FileSystem.MoveDirectory(_originalpath, _newpath, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, moveDirReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, moveDirReq), FileSystem.PRIORITY_NORMAL, null);
            m_requests.Add(moveDirReq);
        }

        private void Action_MoveFile(SourceControlRequest.RequestComplete _onComplete, String _originalpath, String _newpath, bool _checkExists)
        {
            IFileRequest moveFileReq = null;
            // A file that is missing when checked is skipped without an error, and no request is
            // added. Its completion callback never runs.
            if (_checkExists && !File.Exists(_originalpath))
            {
                Finished(null, null);
                return;
            }

            moveFileReq = FileSystem.MoveFile(_originalpath, _newpath, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, moveFileReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, moveFileReq), FileSystem.PRIORITY_NORMAL, null);
            m_requests.Add(moveFileReq);
        }

        private void Action_CopyFile(SourceControlRequest.RequestComplete _onComplete, String _copyFrom, String _copyTo)
        {
            IFileRequest copyFileReq = null;
            copyFileReq = FileSystem.CopyFile(_copyFrom, _copyTo, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, copyFileReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, copyFileReq));
            m_requests.Add(copyFileReq);
        }

        private void Action_CopyDir(SourceControlRequest.RequestComplete _onComplete, String _copyFrom, String _copyTo)
        {
            IFileRequest copyDirReq = null;
            copyDirReq = FileSystem.CopyDirectory(_copyFrom, _copyTo, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, copyDirReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, copyDirReq), 0, null, null);
            m_requests.Add(copyDirReq);
        }

        private void Action_DeleteDirectory(SourceControlRequest.RequestComplete _onComplete, String _path)
        {
            IFileRequest deleteDirReq = null;
            deleteDirReq = FileSystem.DeleteDirectory(_path, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, deleteDirReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, deleteDirReq), FileSystem.PRIORITY_NORMAL, null);
            m_requests.Add(deleteDirReq);
        }

        private void Action_DeleteFile(SourceControlRequest.RequestComplete _onComplete, String _filename)
        {
            IFileRequest deleteFileReq = null;
            deleteFileReq = FileSystem.DeleteFile(_filename, (_res, _userData) =>
            {
                if (_onComplete != null) _onComplete();
                Finished(_res, deleteFileReq);
            }, (_err, _msg, _userData) => Error(_err, _msg, deleteFileReq), 0, deleteFileReq);
            m_requests.Add(deleteFileReq);
        }

        private void Action_AddToRepository(SourceControlRequest.RequestComplete _onComplete, List<String> _paths)
        {
        }

        private void Action_CreateRepository(SourceControlRequest.RequestComplete _onComplete, String _path)
        {
        }        

        private void Action_DestroyRepository(SourceControlRequest.RequestComplete _onComplete, String _path)
        {
        }

        private void Action_CloneRepository(SourceControlRequest.RequestComplete _onComplete, String _url, String _path)
        {
        }   
                
        private void Action_RemoveFromRepository(SourceControlRequest.RequestComplete _onComplete, List<String> _paths)
        {
        }

        private void Action_Status(SourceControlRequest.RequestComplete _onComplete, List<String> _paths)
        {
        }
        
        private void Action_ShowLog(SourceControlRequest.RequestComplete _onComplete, String _rev)
        {
        }
        
        private void Action_Commit(SourceControlRequest.RequestComplete _onComplete, String _message)
        {
        }

        private void Action_UseTheirs(SourceControlRequest.RequestComplete onComplete, String filename)
        {
        }

        private void Action_UseOurs(SourceControlRequest.RequestComplete onComplete, String filename)
        {
        }

        private void Action_Merge(SourceControlRequest.RequestComplete onComplete, String filename)
        {
        }

        private void Action_FinaliseMerge(SourceControlRequest.RequestComplete onComplete)
        {
        }

        private void Action_Diff(SourceControlRequest.RequestComplete onComplete, String filename, string currentCommit)
        {
        }

        private void Action_RevertPaths(SourceControlRequest.RequestComplete _onComplete, List<String> _paths)
        {
        }

        private void Action_RevertRevision(SourceControlRequest.RequestComplete _onComplete, String _revision, List<String> _paths)
        {
        }

        /// <summary>
        /// Finished is called for every completed or failed file request. It removes the request
        /// from m_requests, and when none remain it either resumes processing after a
        /// WaitForPrevious or, once the action queue is also empty, raises exactly one of
        /// OnCompleted or OnError.
        /// </summary>
        protected void Finished(object _result, IFileRequest _completedRequest)
        {
            if (_completedRequest != null)
            {
                lock(m_requests)
                    m_requests.Remove(_completedRequest);
            }

            // This count is read outside the lock, so it is only consistent when callbacks arrive
            // one at a time.
            if (m_requests.Count == 0)
            {
                if (m_waiting)
                {
                    // The wait flag is cleared before reprocessing, so the next WaitForPrevious in
                    // the queue is judged afresh against m_requests.
                    m_waiting = false;
                    ProcessRequests();
                }
                else if (m_actionrequests.Count == 0)
                {
                    // Before End is called, setting Completed has no effect, so Succeeded stays
                    // false and OnError is raised even if nothing failed.
                    Completed = true;
                    if (Succeeded)
                    {
                        if (OnCompleted.HasListeners)
                        {
                            OnCompleted.Throw(m_description, m_userData);
                        }
                    }
                    else if (OnError.HasListeners)
                    {
                        OnError.Throw(m_description,m_userData);
                    }
                }
            }
        }

        /// <summary>
        /// A failure is logged with the action description as a prefix, and the action is marked
        /// unsuccessful. The failed request is then treated as finished, so the remaining requests
        /// still run and the outcome is reported once at the end.
        /// </summary>
        protected void Error(FileError _error, string _message, IFileRequest _failedRequest)
        {
            var msg = m_description + ": " + _message;

            Log.WriteLine(eLog.Userlevel, msg);
            StudioConsole.WriteLine(msg);
            m_success = false;
            Finished(null, _failedRequest);
        }
    }
}
