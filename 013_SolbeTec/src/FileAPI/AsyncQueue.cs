using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;

namespace SolbeTec.FileAPI
{
    /// <summary>
    /// The IAsyncQueue the local file system runs its requests on (written from its callers): queued
    /// requests run on its workers in priority order (lowest value first, so PRIORITY_HIGH = -999 runs
    /// before PRIORITY_NORMAL = 0); finished requests wait until DispatchCompletedRequests reports
    /// them on the calling thread.
    /// </summary>
    public class AsyncQueue : IAsyncQueue
    {
        private readonly List<IAsyncRequest> m_pending = new List<IAsyncRequest>();
        private readonly Queue<IAsyncRequest> m_completed = new Queue<IAsyncRequest>();
        private readonly object m_lock = new object();
        private readonly SemaphoreSlim m_signal = new SemaphoreSlim(0);
        private readonly CancellationTokenSource m_stop = new CancellationTokenSource();
        private readonly Task[] m_workers;

        /// <summary>Starts _workers workers, so up to that many requests run at once.</summary>
        public AsyncQueue(int _workers = 1)
        {
            m_workers = new Task[System.Math.Max(1, _workers)];
            for (int i = 0; i < m_workers.Length; i++)
                m_workers[i] = Task.Run(Run);
        }

        private async Task Run()
        {
            while (!m_stop.IsCancellationRequested)
            {
                try { await m_signal.WaitAsync(m_stop.Token).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }

                IAsyncRequest next = null;
                lock (m_lock)
                {
                    if (m_pending.Count > 0)
                    {
                        next = m_pending[0];
                        m_pending.RemoveAt(0);
                    }
                }
                if (next == null) continue;
                try
                {
                    await next.Execute().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Critical, "File request failed: " + e.Message);
                }
                lock (m_lock) { m_completed.Enqueue(next); }
            }
        }

        public void QueueRequest(IAsyncRequest _request)
        {
            lock (m_lock)
            {
                // Stable insert: after every request of the same or a more urgent priority.
                int i = m_pending.FindIndex(r => r.Priority > _request.Priority);
                if (i < 0) m_pending.Add(_request); else m_pending.Insert(i, _request);
            }
            m_signal.Release();
        }

        public bool PrioritiseRequest(IAsyncRequest _request)
        {
            lock (m_lock)
            {
                if (!m_pending.Remove(_request)) return false;
                m_pending.Insert(0, _request);
                return true;
            }
        }

        public bool DispatchCompletedRequests(int _amount = -1)
        {
            bool any = false;
            while (_amount != 0)
            {
                IAsyncRequest done;
                lock (m_lock)
                {
                    if (m_completed.Count == 0) break;
                    done = m_completed.Dequeue();
                }
                done.ResultOperation();
                any = true;
                if (_amount > 0) _amount--;
            }
            return any;
        }

        public void Clear()
        {
            lock (m_lock) { m_pending.Clear(); }
        }

        public void Dispose()
        {
            Clear();
            m_stop.Cancel();
        }
    }
}
