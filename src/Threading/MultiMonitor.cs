using System;
using System.Threading;

namespace BraroTec.ProcessingService.Common.Threading
{
    public class MultiMonitor
    {
        private readonly object l = new object();
        private readonly EventWaitHandle ewh = new EventWaitHandle(true, EventResetMode.ManualReset);
        private Int32 number;

        public void Enter()
        {
            lock (l)
            {
                number++;
                ewh.Reset();
            }
        }

        public void Exit()
        {
            lock (l)
            {
                number--;
                if (number <= 0)
                {
                    ewh.Set();
                }
            }
        }

        public void Wait()
        {
            ewh.WaitOne();
        }
    }
}
