/*
 * Checks the job queue thread. Jobs added from the test thread must run one at a time, in order,
 * on a single worker thread in the apartment that was asked for. CancelAllJobs must drop only jobs
 * that have not yet started.
 */
using System.Collections.Generic;
using System.Threading;
using ManagedSetupSupport;
using Xunit;

namespace ManagedSetupUI.Tests
{
    public class JobQueueThreadManagerTests
    {
        [Fact]
        public void JobsRunInOrderOnOneThreadOfTheApartmentAsked()
        {
            var manager = new JobQueueThreadManager();
            manager.CreateThread(ApartmentState.MTA);
            var order = new List<int>();
            var threads = new HashSet<Thread>();
            var apartments = new HashSet<ApartmentState>();

            for (int i = 0; i < 20; i++)
            {
                int job = i;
                manager.AddQueueFunction(() =>
                {
                    order.Add(job);
                    threads.Add(Thread.CurrentThread);
                    apartments.Add(Thread.CurrentThread.GetApartmentState());
                });
            }
            // The asserts below read the lists without waiting, so they rely on DestroyThread
            // finishing the queued jobs and ending the worker before it returns. The lists are
            // touched only by the worker until then.
            manager.DestroyThread();

            Assert.Equal(20, order.Count);
            for (int i = 0; i < 20; i++) { Assert.Equal(i, order[i]); }
            Thread worker = Assert.Single(threads);
            Assert.NotSame(Thread.CurrentThread, worker);
            // The worker being dead shows that DestroyThread ended the thread instead of leaving
            // it running.
            Assert.False(worker.IsAlive);
            Assert.Equal(ApartmentState.MTA, Assert.Single(apartments));
        }

        [Fact]
        public void CancelAllJobsDropsOnlyTheJobsNotYetStarted()
        {
            var manager = new JobQueueThreadManager();
            manager.CreateThread(ApartmentState.MTA);
            var started = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var ran = new List<string>();

            manager.AddQueueFunction(() => { started.Set(); release.Wait(); ran.Add("running"); });
            manager.AddQueueFunction(() => ran.Add("queued"));
            // Waiting until the first job is running ensures the cancel falls while the second job
            // is still queued. Without this wait, the first job could be dropped as well.
            Assert.True(started.Wait(10000));
            manager.CancelAllJobs();
            // A job added after the cancel must still run, which shows that the cancel clears the
            // queue rather than closing it.
            manager.AddQueueFunction(() => ran.Add("after cancel"));
            release.Set();
            manager.DestroyThread();

            Assert.Equal(new[] { "running", "after cancel" }, ran);
        }
    }
}
