/*
 * Checks AsyncTask built from a work callback. A task succeeds when its callback returns true and
 * fails when the callback returns false or throws. Progress runs from 0 to 100 and follows
 * StepCount and IncStep. Child tasks run through ExecuteTask and can be joined with WaitAll or
 * WaitAny, and cancelling the parent reaches the child it is running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Syromex.UpgradeWrap.Tasks;
using Xunit;

namespace SyromexUpgradeWrap.Tests
{
    public class AsyncTaskTests
    {
        [Fact]
        public void Start_RunsWorkReportsProgressAndCompletes()
        {
            var progress = new List<int>();
            AsyncTaskCompletedEventArgs done = null;
            // Arguments as used here: work callback, the state passed to it, completed handler,
            // and the user state that comes back in the event.
            var task = new AsyncTask((t, state) => (string)state == "go", "go", (s, e) => done = e, "user");
            task.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);

            Assert.True(task.Start());
            Assert.True(task.WaitDone(5000));
            Assert.Equal(TaskCompletedStatus.Success, done.Status);
            Assert.Equal("user", done.UserState);
            // Start reports 0 and completion reports 100, with nothing in between for a task
            // without steps.
            Assert.Equal(new[] { 0, 100 }, progress);
        }

        [Fact]
        public void FailingWork_GivesFailedStatusWithErrorAndText()
        {
            var task = new AsyncTask((t, s) => { throw new InvalidOperationException("boom"); }, null);

            // Start(true) runs the work before returning its result, so status and error can be
            // read at once.
            Assert.False(task.Start(true));
            Assert.Equal(TaskCompletedStatus.Failed, task.CompletedStatus);
            Assert.Equal("boom", task.ErrorText);
            Assert.IsType<InvalidOperationException>(task.Error);
            // A plain false return also fails the task, not only a thrown exception.
            Assert.False(new AsyncTask((t, s) => false, null).Start(true));
        }

        [Fact]
        public void ChildTasks_StepProgressAndCancelReachesChildren()
        {
            var steps = new List<int>();
            var parent = new AsyncTask((t, s) =>
            {
                t.StepCount = 2;
                t.ExecuteTask(new AsyncTask((c, x) => true, null));
                // With StepCount 2, one IncStep reports 100 * 1 / 2 = 50.
                t.IncStep();
                var a = new AsyncTask((c, x) => true, null);
                a.Start();
                Assert.True(t.WaitAll(a));
                Assert.Same(a, t.WaitAny(a));
                return true;
            }, null);
            parent.ProgressChanged += (s, e) => steps.Add(e.ProgressPercentage);
            Assert.True(parent.Start(true));
            Assert.Contains(50, steps);

            var running = new ManualResetEvent(false);
            // Cancellation is cooperative: the child only ends because it polls IsCancelled.
            var child = new AsyncTask((c, x) => { running.Set(); while (!c.IsCancelled) Thread.Sleep(20); return false; }, null);
            var outer = new AsyncTask((t, s) => t.ExecuteTask(child), null);
            outer.Start();
            Assert.True(running.WaitOne(5000));
            // Cancelling the outer task must reach the child it is running through ExecuteTask,
            // and both end as Cancelled.
            outer.Cancel();

            Assert.True(child.AsyncWaitHandle.WaitOne(5000));
            Assert.True(outer.AsyncWaitHandle.WaitOne(5000));
            Assert.Equal(TaskCompletedStatus.Cancelled, child.CompletedStatus);
            Assert.Equal(TaskCompletedStatus.Cancelled, outer.CompletedStatus);
        }
    }
}
