/*
 * Runs a queue of named asynchronous jobs one after another; each job gets a callback that it must
 * invoke to continue. Run stores the result and progress callbacks and the job count, then
 * ExecuteNextJob dequeues a job and passes it a lambda. On success the lambda reports percent
 * progress and starts the next job. On failure, or when the job throws synchronously, it records
 * FailedJob and reports false, which ends the chain. Jobs must be added before Run, because the
 * progress denominator is taken there.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.MiscPlugins.MarketplacePackage
{
    class JobQueue
    {
        public class Job
        {
            public JobFunc m_func;
            public string m_name;

            public Job(JobFunc _func, string _name=null )
            {
                m_func = _func;
                m_name = _name != null ? _name : string.Empty;
            }
        };

        public string FailedJob
        {
            get;
            private set;
        }

        /// <summary>
        /// A job that never invokes the callback it is given stalls the queue, and neither result
        /// callback is ever called.
        /// </summary>
        public delegate void JobFunc(JobResultCallback _result);

        public void AddJob(string _name, JobFunc _jobDel )
        {
            m_jobs.Enqueue( new Job( _jobDel, _name ) );
        }

        public void Run(JobResultCallback _result, JobProgressCallback _progressCallback )
        {
            m_resultCallback = _result;
            m_progressCallback = _progressCallback;
            // This count is the progress denominator. With an empty queue, ExecuteNextJob reports
            // success at once, so the division below is never reached with zero.
            m_jobCount = m_jobs.Count;
            FailedJob = string.Empty;
            ExecuteNextJob();
        }

        void ExecuteNextJob()
        {
            // If no more jobs report that we succeeded
            if (m_jobs.Count == 0)
            {
                m_resultCallback(true, null);
                return;
            }

            // Kick off next job in queue.
            Job nextJob = m_jobs.Dequeue();

            Log.WriteLine(eLog.Developer, "Starting job:{0}...", nextJob.m_name);

            try
            {
                // Make sure next job gets called, or quit if it reports failure
                nextJob.m_func(  (bool _bSuccess, object _msg) =>
                {
                    if ( _bSuccess )
                    {
                        // Example: with 4 jobs, after the first succeeds the queue holds 3, so
                        // progress is (4 - 3) * 100 / 4 = 25.
                        float progress = (m_jobCount - m_jobs.Count) * 100.0f / m_jobCount;
                        if ( m_progressCallback != null)
                        {
                            m_progressCallback(progress);
                        }

                        // The next job starts from inside the previous job's callback, so jobs
                        // that complete synchronously nest one call deeper per job.
                        ExecuteNextJob();
                    }
                    else
                    {
                        Log.WriteLine(eLog.Developer, "FAILED job:{0}", nextJob.m_name );
                        string errorString = _msg as string;

                        if (errorString != null)
                        {
                            Log.WriteLine(eLog.Developer, "- with error:{0}", errorString);
                        }

                        FailedJob = nextJob.m_name;
                        m_resultCallback(false, _msg);
                    }
                });
            }
            catch (Exception e)
            {
                // Only exceptions thrown while m_func itself runs are caught here; the result
                // callback receives e.Message rather than the exception.
                Log.WriteLine(eLog.Developer, "FAILED job:{0} with exception:{1}", nextJob.m_name, e.ToString());
                FailedJob = nextJob.m_name;
                m_resultCallback(false, e.Message);
            }
        }

        /// <summary>
        /// Takes the message from an ErrorResult or a plain string. Any other type, or a null or
        /// empty message, falls back to the title, and the output is written to the console as
        /// "title - message".
        /// </summary>
        internal static void ShowErrorDialog(string title, object _obj)
        {
            // there are multiple types of error we can get either an ErrorResult or a string
            string message = null;
            if (_obj is ErrorResult)
            {
                ErrorResult err= (ErrorResult) _obj;
                message = err.Message;
            }
            else if (_obj is string)
            {
                message = _obj as string;
            }
         
            if ( string.IsNullOrEmpty( message ) )
            {
                message = title;
            }

            Console.WriteLine(title + " - " + message);
        }
        Queue<Job> m_jobs = new Queue<Job>();
        JobResultCallback m_resultCallback;
        JobProgressCallback m_progressCallback;
        int m_jobCount = 0;
    };
}
