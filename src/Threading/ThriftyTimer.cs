/*
 * Runs a callback on the thread pool only when work has been requested, and never twice at once.
 * Schedule sets a Scheduled flag and, if no run is in progress, starts the timer with an immediate
 * tick and a period of Interval. Each tick that finds the flag runs the callback, and the timer is
 * stopped once a run finishes with no new request.
 */
using System;
using System.Threading;

namespace BraroTec.ProcessingService.Common.Threading
{
    public class ThriftyTimer : IDisposable
    {
        public TimeSpan Interval { get; }

        private readonly object workStatusLock = new object();

        private TimerWorkStatus workStatus;
        private System.Threading.Timer timer;
        private readonly Action timerAction;

        #region Lifecycle

        public ThriftyTimer(TimeSpan tickInterval, Action timerCallback)
        {
            this.Interval = tickInterval;
            this.timerAction = timerCallback;

            timer = new Timer(TimerTick, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        ~ThriftyTimer()
        {
            Dispose(false);
        }

        #endregion

        public void Schedule()
        {
            lock (workStatusLock)
            {
                workStatus |= TimerWorkStatus.Scheduled;

                if (!workStatus.HasFlag(TimerWorkStatus.Running))
                {
                    EnableTimerAndRunIt();
                }
            }
        }

        [Flags]
        private enum TimerWorkStatus
        {
            Disabled = 0,
            Scheduled = 1 << 0,
            Running = 1 << 1
        }

        private void TimerTick(object e)
        {
            lock (workStatusLock)
            {
                if (workStatus.HasFlag(TimerWorkStatus.Running))
                {
                    return;
                }

                if (!workStatus.HasFlag(TimerWorkStatus.Scheduled))
                {
                    return;
                }

                // Assigning Running alone also clears Scheduled, so one run consumes every request
                // made before it. A Schedule call during the run sets the flag again, and several
                // such calls still lead to just one more run.
                workStatus = TimerWorkStatus.Running;
            }

            try
            {
                timerAction();
            }
            finally
            {
                lock (workStatusLock)
                {
                    workStatus &= ~TimerWorkStatus.Running;

                    // With a pending request the period stays active, and the next tick, up to
                    // Interval later, runs the callback again. Otherwise the timer is stopped.
                    if (!workStatus.HasFlag(TimerWorkStatus.Scheduled))
                    {
                        DisableTimer();
                    }
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // After disposal timer is null, so later Schedule calls only set the flag and never
            // start anything.
            lock (workStatusLock)
            {
                workStatus = TimerWorkStatus.Disabled;
                timer?.Dispose();
                timer = null;
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        private void DisableTimer()
        {
            // A due time of zero with an infinite period gives one immediate tick, which finds no
            // Scheduled flag and returns, and then no further ticks.
            timer?.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        private void EnableTimerAndRunIt()
        {
            timer?.Change(TimeSpan.Zero, Interval);
        }
    }
}
