using System;
using System.Threading;
using System.Threading.Tasks;
using Core.CoreOS.FileAPI;

namespace SolbeTec.FileAPI
{
    /// <summary>
    /// One queued file operation (written from its callers in FileSystem and FileSystem_Local).
    /// FileOperation runs on the queue's worker and records Result and OnResult; OnResult runs when
    /// the queue dispatches the completed request (or when a caller waits on it), and reports
    /// through the callbacks given to done().
    /// </summary>
    public class FileRequest : IFileRequest, IAsyncRequest
    {
        private FileOpCompleteCallback m_onComplete;
        private FileOpErrorCallback m_onError;
        private readonly ManualResetEventSlim m_executed = new ManualResetEventSlim(false);
        private int m_dispatched;

        public FileRequest(int _priority)
        {
            Priority = _priority;
            Result = FileError.Pending;
        }

        public FileError Result { get; set; }

        public int Priority { get; set; }

        /// <summary>The work to run; set by the file system before the request is queued.</summary>
        public FileOperation FileOperation { get; set; }

        /// <summary>What to report once the work is done; set by the work itself.</summary>
        public RequestResult OnResult { get; set; }

        public void done(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
        {
            m_onComplete = _oncomplete;
            m_onError = _onerror;
        }

        public void Complete(object _result, object _userData) => m_onComplete?.Invoke(_result, _userData);

        public void Error(FileError _result, string _message, object _userData) => m_onError?.Invoke(_result, _message, _userData);

        /// <summary>Blocks until the work has run, reports its result if the queue has not yet, and returns Result.</summary>
        public FileError wait()
        {
            m_executed.Wait();
            ResultOperation();
            return Result;
        }

        public async Task Execute()
        {
            try
            {
                if (FileOperation != null)
                    await FileOperation().ConfigureAwait(false);
            }
            finally
            {
                m_executed.Set();
            }
        }

        public void ResultOperation()
        {
            if (Interlocked.Exchange(ref m_dispatched, 1) == 0)
                OnResult?.Invoke();
        }

        public int CompareTo(IAsyncRequest _other) => _other == null ? -1 : Priority.CompareTo(_other.Priority);

        public void Dispose() => m_executed.Dispose();
    }
}
