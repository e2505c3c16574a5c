/*
 * Checks ThriftyTimer by counting runs of its action and waiting on events. Nothing runs until
 * Schedule is called, and one Schedule gives one run. Nothing runs after Dispose, and schedules
 * that arrive while a run is still going collapse into a single later run.
 */
using System;
using System.Diagnostics;
using System.Threading;
using BraroTec.ProcessingService.Common.Threading;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class ThriftyTimerTests
    {
        private static readonly TimeSpan Generous = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// How long a test waits before it concludes that no run happened, while Generous bounds
        /// the wait for a run that must happen.
        /// </summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);

        [Fact]
        public void RunsOnlyWhenScheduledAndStopsWhenDisposed()
        {
            var runs = 0;
            var ran = new AutoResetEvent(false);
            var timer = new ThriftyTimer(Interval, () => { Interlocked.Increment(ref runs); ran.Set(); });

            Assert.False(ran.WaitOne(Quiet));
            timer.Schedule();
            Assert.True(ran.WaitOne(Generous));
            // One Schedule yields one run, not a repeating timer.
            Assert.False(ran.WaitOne(Quiet));

            timer.Dispose();
            timer.Schedule();
            Assert.False(ran.WaitOne(Quiet));
            Assert.Equal(1, runs);
        }

        [Fact]
        public void SchedulesDuringARunCoalesceIntoOneMoreRun()
        {
            var runs = 0;
            var started = new AutoResetEvent(false);
            var release = new ManualResetEvent(false);
            var sinceFirstRun = new Stopwatch();
            var secondRunAfter = TimeSpan.Zero;
            using (var timer = new ThriftyTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (Interlocked.Increment(ref runs) == 1)
                {
                    sinceFirstRun.Start();
                }
                else
                {
                    secondRunAfter = sinceFirstRun.Elapsed;
                }
                started.Set();
                // Blocks the first run so that the three schedules below all arrive while it is
                // still going.
                release.WaitOne(Generous);
            }))
            {
                timer.Schedule();
                Assert.True(started.WaitOne(Generous));
                timer.Schedule();
                timer.Schedule();
                timer.Schedule();
                release.Set();

                Assert.True(started.WaitOne(Generous));
                // The three schedules made during the first run yield exactly one more run, not
                // three.
                Assert.False(started.WaitOne(Quiet));
                Assert.Equal(2, runs);
                // The bound is half the one-second interval, measured from the start of the first
                // run.
                Assert.True(secondRunAfter >= TimeSpan.FromSeconds(0.5), $"second run after {secondRunAfter}");
            }
        }
    }
}
