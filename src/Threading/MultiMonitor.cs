/*
 * Counts outstanding Enter calls so that Wait blocks until every entry has been matched by an
 * Exit.
 */
using System;
using System.Threading;

namespace BraroTec.ProcessingService.Common.Threading
{
    public class MultiMonitor
    {
        private readonly object entriesLock = new object();
        /// <summary>
        /// Starts signalled, so Wait returns at once when nothing has entered. Enter resets it, and
        /// the Exit that brings the count to zero or below sets it again.
        /// </summary>
        private readonly EventWaitHandle allExitedEvent = new EventWaitHandle(true, EventResetMode.ManualReset);
        private Int32 enteredCount;

        public void Enter()
        {
            lock (entriesLock)
            {
                enteredCount++;
                allExitedEvent.Reset();
            }
        }

        public void Exit()
        {
            lock (entriesLock)
            {
                enteredCount--;
                if (enteredCount <= 0)
                {
                    allExitedEvent.Set();
                }
            }
        }

        public void Wait()
        {
            allExitedEvent.WaitOne();
        }
    }
}
