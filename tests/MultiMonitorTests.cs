/*
 * Checks that MultiMonitor.Wait blocks while any Enter lacks a matching Exit, and returns once
 * every entry has exited. Waiters run on background threads, so a wait that never ends cannot keep
 * the test process alive. A Join with the short timeout shows that a waiter is blocked, and one
 * with the generous timeout shows that it was released.
 */
using System;
using System.Threading;
using BraroTec.ProcessingService.Common.Threading;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class MultiMonitorTests
    {
        private static readonly TimeSpan Generous = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan Short = TimeSpan.FromMilliseconds(300);

        private static Thread StartWaiting(MultiMonitor monitor)
        {
            var waiting = new Thread(monitor.Wait) { IsBackground = true };
            waiting.Start();
            return waiting;
        }

        [Fact]
        public void WaitBlocksUntilEveryEntryHasExited()
        {
            var monitor = new MultiMonitor();
            // With no entries, Wait is expected to return at once, and it does so again on a
            // second call.
            Assert.True(StartWaiting(monitor).Join(Generous));
            Assert.True(StartWaiting(monitor).Join(Generous));

            monitor.Enter();
            var waiting = StartWaiting(monitor);
            // A false result after 300 ms means the waiter is still blocked on the open entry.
            Assert.False(waiting.Join(Short));

            monitor.Exit();
            Assert.True(waiting.Join(Generous));
        }

        [Fact]
        public void TwoEntriesNeedTwoExits()
        {
            var monitor = new MultiMonitor();
            monitor.Enter();
            monitor.Enter();
            var waiting = StartWaiting(monitor);

            monitor.Exit();
            // One Exit out of two Enters still leaves the waiter blocked.
            Assert.False(waiting.Join(Short));

            monitor.Exit();
            Assert.True(waiting.Join(Generous));
        }
    }
}
