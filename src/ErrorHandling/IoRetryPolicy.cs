/*
 * Retries file-system work that fails with I/O, access, COM or invalid-operation exceptions, and
 * waits longer after each failure. It supplies the two hooks that the RetryPolicyBase loop calls:
 * EvaluateRetry decides whether a caught exception may be retried, and
 * CalculateSleepTimeAfterFailure gives the pause before the next attempt. A lazily created shared
 * instance, Default, logs through LogFactory.IO and allows seven attempts.
 */
using System;
using BraroTec.ProcessingService.Common.Logging;

namespace BraroTec.ProcessingService.Common.ErrorHandling
{
    public class IoRetryPolicy : RetryPolicyBase
    {
        private const int DefaultMaximumRetryCount = 7;
        private const int DefaultWaitMultiplyConstant = 1000;

        private static readonly object defaultRetryPolicyLock = new object();

        private static IoRetryPolicy defaultRetryPolicy;

        private static void InitializeDefaultPolicy()
        {
            var logger = LogFactory.IO;
            defaultRetryPolicy = new IoRetryPolicy(logger);
        }

        public static IoRetryPolicy Default
        {
            get
            {
                // The check outside the lock skips locking once the instance exists; the check
                // inside stops two threads that both saw null from each creating an instance.
                if (defaultRetryPolicy == null)
                {
                    lock (defaultRetryPolicyLock)
                    {
                        if (defaultRetryPolicy == null)
                        {
                            InitializeDefaultPolicy();
                        }
                    }
                }
                return defaultRetryPolicy;
            }
        }

        /// <summary>
        /// Only the three-argument constructor replaces this value, so the other constructors
        /// double the wait after each failure.
        /// </summary>
        private readonly int waitTimeExponentBase = 2;

        public IoRetryPolicy(int maxRetries, ILogger logger, int waitTimeExponentBase) : base(maxRetries, logger)
        {
            this.waitTimeExponentBase = waitTimeExponentBase;
        }

        public IoRetryPolicy(int maxRetries, ILogger logger) :
            base(maxRetries, logger)
        {
        }

        public IoRetryPolicy(ILogger logger) :
            base(DefaultMaximumRetryCount, logger)
        {
        }

        protected override bool EvaluateRetry(Exception e)
        {
            // A null exception is never retryable, so the base loop treats it as final.
            if (e == null) { return false; }

            return e is System.IO.IOException
                || e is System.UnauthorizedAccessException
                || e is System.Runtime.InteropServices.COMException
                || e is System.InvalidOperationException;
        }

        protected override TimeSpan CalculateSleepTimeAfterFailure(int retryIndex)
        {
            // With base 2 the waits are 1000 ms for index 0, 2000 ms for index 1 and 32000 ms for
            // index 5; for Default the six waits before the seventh attempt add up to 63 seconds.
            return TimeSpan.FromMilliseconds(Math.Pow(waitTimeExponentBase, retryIndex) * DefaultWaitMultiplyConstant);
        }
    }
}
