using System;
using System.Collections.Generic;
using System.Threading;

namespace ManagedSetupSupport
{
    /// <summary>
    /// Runs queued jobs one at a time, in the order they were added, on one background worker
    /// thread of the apartment asked for. A job's exception is not caught here, so it reaches the
    /// AppDomain's UnhandledException handler.
    /// </summary>
    public class JobQueueThreadManager
    {
        private readonly object m_lock = new object();
        private readonly Queue<Action> m_jobs = new Queue<Action>();
        private Thread m_thread;
        private bool m_isExitRequested;

        public void CreateThread(ApartmentState apartmentState)
        {
            m_isExitRequested = false;
            m_thread = new Thread(ThreadProc);
            // Set before Start, because the apartment cannot change once the thread runs.
            m_thread.SetApartmentState(apartmentState);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void AddQueueFunction(Action job)
        {
            lock (m_lock)
            {
                m_jobs.Enqueue(job);
                Monitor.Pulse(m_lock);
            }
        }

        /// <summary>
        /// Drops the jobs not yet started; a job that is running finishes.
        /// </summary>
        public void CancelAllJobs()
        {
            lock (m_lock)
            {
                m_jobs.Clear();
            }
        }

        /// <summary>
        /// Lets the thread finish what is queued, then ends it and waits for it.
        /// </summary>
        public void DestroyThread()
        {
            lock (m_lock)
            {
                m_isExitRequested = true;
                Monitor.Pulse(m_lock);
            }

            if (m_thread != null)
            {
                m_thread.Join();
                m_thread = null;
            }
        }

        private void ThreadProc()
        {
            while (true)
            {
                Action job;
                lock (m_lock)
                {
                    while (m_jobs.Count == 0 && !m_isExitRequested)
                    {
                        Monitor.Wait(m_lock);
                    }

                    // The queue is empty only once the exit was asked for.
                    if (m_jobs.Count == 0)
                    {
                        return;
                    }
                    job = m_jobs.Dequeue();
                }

                job();
            }
        }
    }
}
