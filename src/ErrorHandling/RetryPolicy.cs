/*
 * Builds a retry policy from two delegates instead of a subclass. One decides whether a caught
 * exception is retried; the other gives the pause after the failed attempt with the given
 * zero-based index. The RetryPolicyBase loop calls both.
 */
using System;
using BraroTec.ProcessingService.Common.Logging;

namespace BraroTec.ProcessingService.Common.ErrorHandling
{
    public class RetryPolicy : RetryPolicyBase
    {
        public delegate bool RetryAfterExceptionEvaluator(Exception exception);

        public delegate TimeSpan SleepCalculator(int retryIndex);

        private readonly RetryAfterExceptionEvaluator retryAfterFailureEvaluator;
        private readonly SleepCalculator sleepCalculator;

        public RetryPolicy(int maxRetries, RetryAfterExceptionEvaluator retryAfterFailureEvaluator,
            SleepCalculator sleepCalculator, ILogger logger) : base(maxRetries, logger)
        {
            this.retryAfterFailureEvaluator = retryAfterFailureEvaluator;
            this.sleepCalculator = sleepCalculator;
        }

        protected override bool EvaluateRetry(Exception e)
        {
            // Returning false makes the current failure final: the base rethrows it or passes it
            // to the caller's handler.
            return retryAfterFailureEvaluator(e);
        }

        protected override TimeSpan CalculateSleepTimeAfterFailure(int retryIndex)
        {
            return sleepCalculator(retryIndex);
        }
    }
}
