/*
 * Runs named asynchronous jobs one after another. Each job gets a callback: reporting success
 * starts the next job, while a failure or a thrown exception stops the queue. Run captures the
 * callbacks and the job count, so jobs must be added first. The result callback gets true after
 * the last job, or false and the error for the failing job, whose name is kept in FailedJob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.LocalPackage
{
    internal class JobQueue
    {
        private Queue<Job> m_jobs = new Queue<Job>();
        private JobResultCallback m_resultCallback;
        private JobProgressCallback m_progressCallback;
        private int m_jobCount;

        public string FailedJob { get; private set; }

        public void AddJob(string _name, JobFunc _jobDel)
        {
            m_jobs.Enqueue(new Job(_jobDel, _name));
        }

        public void Run(JobResultCallback _result, JobProgressCallback _progressCallback = null)
        {
            m_resultCallback = _result;
            m_progressCallback = _progressCallback;
            // Jobs are dequeued as they run, so a second Run with no new AddJob calls reports
            // success at once.
            m_jobCount = m_jobs.Count;
            FailedJob = string.Empty;

            ExecuteNextJob();
        }

        private void ExecuteNextJob()
        {
            // This also covers a queue that was empty at Run, which reports success without
            // reaching the division by the zero job count.
            if (m_jobs.Count == 0)
            {
                m_resultCallback(true, null);
                return;
            }

            Job job = m_jobs.Dequeue();

            Log.WriteLine(eLog.ePackages, "Starting job:{0}...", job.m_name);

            try
            {
                job.m_func(delegate (bool _bSuccess, object _msg)
                {
                    // Progress is the percentage of jobs finished. With 2 jobs, after the first
                    // succeeds one remains, so (2 - 1) * 100 / 2 = 50; after the second it is 100.
                    if (_bSuccess)
                    {
                        // execute next job
                        float percentage = ((m_jobCount - (float)m_jobs.Count) * 100) / m_jobCount;
                        if (m_progressCallback != null)
                        {
                            m_progressCallback(percentage);
                        }
                        // The next job starts inside this callback, so jobs that finish
                        // synchronously nest ExecuteNextJob calls on the stack.
                        ExecuteNextJob();
                    }
                    else
                    {
                        Log.WriteLine(eLog.ePackages, "FAILED job:{0}", job.m_name);
                        string msg = _msg as string;
                        if (msg != null)
                        {
                            Log.WriteLine(eLog.ePackages, "- with error:{0}", msg);
                        }
                        FailedJob = job.m_name;
                        m_resultCallback(false, _msg);
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown synchronously by the job call are reported like a failure,
                // with the exception message as the error.
                Log.WriteLine(eLog.ePackages, "FAILED job:{0} with exception:{1}", job.m_name, ex.ToString());
                FailedJob = job.m_name;
                m_resultCallback(false, ex.Message);
            }
        }

        internal static void ShowErrorDialog(string title, object _obj)
        {
            string msg = null;
            string[] args = null;

            // An ErrorResult supplies a message and its arguments, and a string is the message
            // itself. Anything else, such as null, leaves the message empty, so the title is shown
            // in its place.
            if (_obj is ErrorResult)
            {
                ErrorResult er = (ErrorResult)_obj;
                msg = er.Message;
                args = er.MessageArgs;
            }
            else if (_obj is string)
            {
                msg = _obj as string;
            }

            if (string.IsNullOrEmpty(msg))
            {
                msg = title;
            }

            MessageDialog.ShowWarning(title, msg, args);
        }

        public class Job
        {
            public JobFunc m_func;
            public string m_name;

            public Job(JobFunc _func, string _name = null)
            {
                m_func = _func;
                m_name = _name ?? string.Empty;
            }
        }

        public delegate void JobFunc(JobResultCallback _result);
    }
}
