/*
 * Checks MultiTimer, which runs TimerTask callbacks in the background at a resolution given in
 * milliseconds. The first test adds tasks, runs one once, repeats one, finds them by name, removes
 * one and runs one early. It then vetoes one through the pre-perform event and stops the timer.
 * The second checks that Add returns promptly while the scheduler waits out a long resolution.
 * Every wait is bounded by Patience, so a scheduler that never acts fails the test instead of
 * hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Alvotor.Utilities.MultiTimer;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class MultiTimerTests
    {
        /// <summary>
        /// Captures everything written to Trace so the timer's warnings can be checked, using a
        /// concurrent queue because writes may come from the timer's thread.
        /// </summary>
        private class CollectingListener : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public override void Write(string message) { Lines.Enqueue(message); }
            public override void WriteLine(string message) { Lines.Enqueue(message); }
        }

        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        [Fact]
        public void TasksRunRepeatAndAreManaged()
        {
            var listener = new CollectingListener();
            Trace.Listeners.Add(listener);
            var timer = new MultiTimer.MultiTimer(10, "test");
            try
            {
                // Adding before Start is refused: Add returns null and writes a warning to Trace.
                Assert.Null(timer.Add(new TimerTask(0)));
                Assert.Contains(listener.Lines, line => line.Contains("Warning") && line.Contains("Cannot add task"));

                timer.Start();
                Assert.True(SpinWait.SpinUntil(() => timer.Active, Patience));

                var once = new ManualResetEventSlim();
                // A Never task with no delay runs once and then leaves the queue, which Find shows
                // by returning no match.
                timer.Add(new TimerTask(0, 0, RepeatBehavior.Never, t => once.Set(), "once"));
                Assert.True(once.Wait(Patience));
                Assert.True(SpinWait.SpinUntil(() => timer.Find("once").Count == 0, Patience));

                var runs = 0;
                var repeated = new ManualResetEventSlim();
                // The 10 ms interval makes the task rerun, and the third run sets the event.
                var repeat = timer.Add(new TimerTask(0, 10, RepeatBehavior.Repeat, t => { if (Interlocked.Increment(ref runs) == 3) repeated.Set(); }, "repeat"));
                Assert.True(repeated.Wait(Patience));
                // Find matches names regardless of case and returns the same object Add returned.
                Assert.Same(repeat, timer.Find("REPEAT").Single());
                timer.Remove(repeat);
                Assert.Empty(timer.Find("repeat"));
                // A removed task can't be run early, so PerformASAP reports false.
                Assert.False(timer.PerformASAP(repeat));

                var soon = new ManualResetEventSlim();
                // The 600000 ms delay, ten minutes, outlasts the wait, so the run can only come
                // from PerformASAP.
                var later = timer.Add(new TimerTask(600000, 0, RepeatBehavior.Never, t => soon.Set(), "later"));
                Assert.True(timer.PerformASAP(later));
                Assert.True(soon.Wait(Patience));

                var vetoedRan = false;
                bool? performed = null;
                var post = new ManualResetEventSlim();
                // Setting perform to false in OnPrePerform skips the callback, and OnPostPerform
                // still fires with done set to false.
                timer.OnPrePerform += (TimerTask t, ref bool perform) => { if (t.Name == "vetoed") perform = false; };
                timer.OnPostPerform += (t, done) => { if (t.Name == "vetoed") { performed = done; post.Set(); } };
                timer.Add(new TimerTask(0, 0, RepeatBehavior.Never, t => vetoedRan = true, "vetoed"));
                Assert.True(post.Wait(Patience));
                Assert.False(performed);
                Assert.False(vetoedRan);

                timer.Add(new TimerTask(600000, 0, RepeatBehavior.Repeat, null, "kept"));
                // The Repeat task with the far delay stays queued, so Count settles at 1 once the
                // earlier tasks have left. Stop then empties the queue and clears Active.
                Assert.True(SpinWait.SpinUntil(() => timer.Count() == 1, Patience));
                timer.Stop();
                Assert.Equal(0, timer.Count());
                Assert.False(timer.Active);
            }
            finally
            {
                // The timer is disposed and the listener removed in finally, even after a failed
                // assertion, so later tests' Trace output isn't collected.
                timer.Dispose();
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void AnIdleSchedulerDoesNotHoldUpAdd()
        {
            // With a 3000 ms resolution, the scheduler spends long stretches waiting between
            // passes.
            using (var timer = new MultiTimer.MultiTimer(3000, "idle"))
            {
                timer.Start();
                // The scheduler has begun its first pass with an empty queue, and waits out its
                // resolution.
                Thread.Sleep(500);
                var watch = Stopwatch.StartNew();
                Assert.NotNull(timer.Add(new TimerTask(600000)));
                // Add must finish well inside the 3000 ms resolution, so it doesn't wait for the
                // scheduler's current pass to end, and 1500 ms leaves margin for slow machines.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1500);
            }
        }
    }
}
