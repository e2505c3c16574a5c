/*
 * Runs a caller's delegate repeatedly until it succeeds, a failure is judged not retryable, or the
 * attempts run out. Each retried failure is logged as a warning, and the thread sleeps before the
 * next attempt. Subclasses decide retryability and the length of the sleep through two abstract
 * hooks. Every public loop uses IsCriticalException, which also makes the last allowed attempt
 * final. That failure is either logged and rethrown (Get, Execute and their Dispose forms) or
 * passed to the caller's handler (the Try forms). The Dispose forms create a fresh resource on
 * each attempt and dispose it afterwards.
 */
using System;
using System.Threading;
using BraroTec.ProcessingService.Common.Logging;

namespace BraroTec.ProcessingService.Common.ErrorHandling
{
    public abstract class RetryPolicyBase
    {
        /// <summary>
        /// Built once and placed in front of every error logged just before a failure is rethrown.
        /// </summary>
        protected readonly string errorPrefix;
        /// <summary>
        /// Index of the last allowed attempt, so a failure there is never retried; with MaxRetries
        /// 7 it is 6, giving attempts 0 to 6 and at most six waits.
        /// </summary>
        protected readonly int maxRetryIndex;
        /// <summary>
        /// May be null: every log call here uses ?., but the Try overloads that take an ILogger
        /// hand it to the caller's handler as it is.
        /// </summary>
        protected readonly ILogger logger;

        /// <summary>
        /// True lets the loop try again if attempts remain; false ends the loop at this failure.
        /// </summary>
        protected abstract bool EvaluateRetry(Exception e);

        /// <summary>
        /// Called only for failures that will be retried, never for the final or a non-retryable
        /// one.
        /// </summary>
        protected abstract TimeSpan CalculateSleepTimeAfterFailure(int retryIndex);

        /// <summary>
        /// Upper bound on attempts, counting the first one.
        /// </summary>
        public int MaxRetries { get; }

        protected RetryPolicyBase(int maxRetries, ILogger logger)
        {
            MaxRetries = maxRetries;
            this.logger = logger;
            maxRetryIndex = maxRetries - 1;
            errorPrefix = $"Operation failed after {maxRetries} retries. ";
        }

        /// <summary>
        /// DefaultErrorFormatter puts the exception's full ToString text into the warning and error
        /// logs.
        /// </summary>
        public TOut Get<TOut>(Func<TOut> actionToRetry)
        {
            return Get(actionToRetry, DefaultErrorFormatter);

        }

        /// <summary>
        /// Passes a formatter whose log text also includes the parameter's ToString value.
        /// </summary>
        public TOut Get<TOut, TIn>(Func<TIn, TOut> actionToRetry, TIn parameter)
        {
            return Get(actionToRetry, parameter, DefaultErrorFormatterWithParam);
        }

        public TOut Get<TIn, TOut>(Func<TIn, TOut> actionToRetry, TIn parameter,
            Func<Exception, TIn, string> exceptionLogFormatter)
        {
            // Each pass is one attempt, and a success returns at once.
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    return actionToRetry(parameter);
                }
                catch (Exception e)
                {
                    // The formatter runs on every failure, so it must not throw; its text serves
                    // for both the warning and the final error.
                    var errorMessage = exceptionLogFormatter(e, parameter);

                    // A non-retryable exception, or any failure on the last allowed attempt, ends
                    // the loop here.
                    if (IsCriticalException(e, iteration))
                    {
                        LogError(errorMessage);
                        // A bare throw keeps the original stack trace of the action's exception.
                        throw;
                    }

                    // Logs the warning, then blocks this thread for the subclass's wait before the
                    // next pass.
                    LogWarningAndWaitAfterFailure(iteration, errorMessage);
                }
            }
            // Reached only when MaxRetries is zero or less; otherwise the pass at maxRetryIndex
            // either returns or rethrows.
            return default(TOut);
        }

        public TOut Get<TOut>(Func<TOut> actionToRetry,
            Func<Exception, string> exceptionLogFormatter)
        {
            // Same loop as the parameterised Get, but nothing is passed to the action or to the
            // formatter.
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    return actionToRetry();
                }
                catch (Exception e)
                {
                    var errorMessage = exceptionLogFormatter(e);

                    if (IsCriticalException(e, iteration))
                    {
                        LogError(errorMessage);
                        throw;
                    }

                    LogWarningAndWaitAfterFailure(iteration, errorMessage);
                }
            }
            return default(TOut);
        }

        public void Execute(Action actionToRetry)
        {
            Execute(actionToRetry, DefaultErrorFormatter);
        }

        public void Execute(Action actionToRetry, Func<Exception, string> logExceptionFormatter)
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    actionToRetry();
                    // Leaves the loop after the first successful run; without it the action would
                    // run again up to MaxRetries times.
                    break;
                }
                catch (Exception e)
                {
                    var message = logExceptionFormatter(e);

                    if (IsCriticalException(e, iteration))
                    {
                        LogError(message);
                        throw;
                    }

                    LogWarningAndWaitAfterFailure(iteration, message);
                }
            }
        }

        public void Execute<T>(Action<T> actionToRetry, T parameter)
        {
            Execute(actionToRetry, parameter, DefaultErrorFormatterWithParam);
        }

        public void Execute<T>(Action<T> actionToRetry, T parameter,
            Func<Exception, T, string> exceptionLogFormatter)
        {
            // Same loop as the parameterless Execute, with the parameter passed to both the action
            // and the formatter.
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    actionToRetry(parameter);
                    break;
                }
                catch (Exception e)
                {
                    var message = exceptionLogFormatter(e, parameter);

                    if (IsCriticalException(e, iteration))
                    {
                        LogError(message);
                        throw;
                    }

                    LogWarningAndWaitAfterFailure(iteration, message);
                }
            }
        }

        public void ExecuteAndDispose<TDisposable>(Func<TDisposable> streamFactory,
            Action<TDisposable> actionToRetry) where TDisposable : IDisposable
        {
            ExecuteAndDispose(streamFactory, actionToRetry, DefaultErrorFormatter);

        }

        public void ExecuteAndDispose<TDisposable>(Func<TDisposable> streamFactory,
            Action<TDisposable> actionToRetry,
            Func<Exception, string> exceptionLogFormatter) where TDisposable : IDisposable
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                // Reset on each pass so that finally disposes only the resource created in this
                // attempt; if the factory throws, the variable stays default and nothing is
                // disposed.
                TDisposable stream = default(TDisposable);
                try
                {
                    // The factory runs inside the try, so a failure to open the resource is
                    // retried the same way as a failure in the action.
                    stream = streamFactory();
                    actionToRetry(stream);
                    break;
                }
                catch (Exception e)
                {
                    var errorMessage = exceptionLogFormatter(e);

                    if (IsCriticalException(e, iteration))
                    {
                        LogError(errorMessage);
                        throw;
                    }

                    LogWarningAndWaitAfterFailure(iteration, errorMessage);
                }
                finally
                {
                    // Runs after the catch block finishes, so a failed attempt's resource is
                    // disposed after the warning and the wait; it is also disposed on success and
                    // before a rethrow leaves the method.
                    stream?.Dispose();
                }
            }
        }

        public TOut GetAndDispose<TDisposable, TOut>(Func<TDisposable> streamFactory,
            Func<TDisposable, TOut> actionToRetry)
            where TDisposable : IDisposable
        {
            return GetAndDispose(streamFactory, actionToRetry, DefaultErrorFormatter);
        }

        public TOut GetAndDispose<TDisposable, TOut>(Func<TDisposable> streamFactory,
            Func<TDisposable, TOut> actionToRetry,
            Func<Exception, string> loggingExceptionFormatter) where TDisposable : IDisposable
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                TDisposable stream = default(TDisposable);
                try
                {
                    stream = streamFactory();
                    // The resource is disposed as soon as this returns, so the result must not
                    // depend on it staying open.
                    return actionToRetry(stream);
                }
                catch (Exception e)
                {
                    var errorMessage = loggingExceptionFormatter(e);

                    if (IsCriticalException(e, iteration))
                    {
                        LogError(errorMessage);
                        throw;
                    }

                    LogWarningAndWaitAfterFailure(iteration, errorMessage);
                }
                finally
                {
                    stream?.Dispose();
                }
            }
            return default(TOut);
        }

        /// <summary>
        /// Never throws from the action. A success returns true; the final or non-retryable
        /// exception goes to exceptionHandling, if given, and the method returns false. No error is
        /// logged here, only warnings for retried failures.
        /// </summary>
        public bool TryExecute(Action actionToRetry, Action<Exception> exceptionHandling = null)
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    actionToRetry();
                    return true;
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        exceptionHandling?.Invoke(e);
                        return false;
                    }

                    // The Try forms have no formatter, so each warning carries the exception's
                    // ToString text.
                    LogWarningAndWaitAfterFailure(iteration, e);
                }
            }
            // Reached only when MaxRetries is zero or less, in which case the action never runs.
            return false;
        }

        /// <summary>
        /// Same as the other TryExecute, but the handler also receives this policy's logger, which
        /// may be null.
        /// </summary>
        public bool TryExecute(Action actionToRetry, Action<Exception, ILogger> exceptionHandling)
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                try
                {
                    actionToRetry();
                    return true;
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        exceptionHandling?.Invoke(e, logger);
                        return false;
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
            }
            return false;
        }

        public bool TryExecuteAndDispose<TDisposable>(Func<TDisposable> streamFactory,
            Action<TDisposable> actionToRetry,
            Action<Exception> exceptionHandling)
            where TDisposable : IDisposable
        {
            // Combines the TryExecute result rules with the per-attempt resource handling of
            // ExecuteAndDispose.
            for (int iteration = 0; iteration < MaxRetries; iteration++)
            {
                TDisposable stream = default(TDisposable);
                try
                {
                    stream = streamFactory();
                    actionToRetry(stream);
                    return true;
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        exceptionHandling?.Invoke(e);
                        return false;
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
                finally
                {
                    stream?.Dispose();
                }
            }
            return false;
        }

        public bool TryExecuteAndDispose<TDisposable>(Func<TDisposable> streamFactory,
            Action<TDisposable> actionToRetry,
            Action<Exception, ILogger> exceptionHandling)
            where TDisposable : IDisposable
        {
            // Same as the overload above, but the handler also receives the policy's logger.
            for (int iteration = 0; iteration < MaxRetries; iteration++)
            {
                TDisposable stream = default(TDisposable);
                try
                {
                    stream = streamFactory();
                    actionToRetry(stream);
                    return true;
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        exceptionHandling?.Invoke(e, logger);
                        return false;
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
                finally
                {
                    stream?.Dispose();
                }
            }
            return false;
        }

        public TOut TryGet<TOut>(Func<TOut> actionToRetry, Func<Exception, TOut> exceptionHandling)
        {
            // This loop allows one more pass than the others, but IsCriticalException still ends
            // it at maxRetryIndex. With MaxRetries 0 it still makes one attempt: maxRetryIndex is
            // -1, so a failure goes straight to the handler.
            for (int iteration = 0; iteration <= MaxRetries; iteration++)
            {
                try
                {
                    return actionToRetry();
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        // The handler's value becomes the result; an exception thrown by the
                        // handler leaves this method.
                        return exceptionHandling(e);
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
            }
            // Reached only when MaxRetries is negative.
            return default(TOut);
        }

        public TOut TryGet<TOut>(Func<TOut> actionToRetry, Func<Exception, ILogger, TOut> exceptionHandling)
        {
            for (int iteration = 0; iteration <= MaxRetries; iteration++)
            {
                try
                {
                    return actionToRetry();
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        return exceptionHandling(e, logger);
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
            }
            return default(TOut);
        }


        /// <summary>
        /// Uses the usual strict loop bound, unlike TryGet, so with MaxRetries 0 no resource is
        /// created and default is returned.
        /// </summary>
        public TOut TryGetAndDispose<TDisposable, TOut>(Func<TDisposable> streamFactory,
            Func<TDisposable, TOut> actionToRetry,
            Func<Exception, TOut> exceptionHandling)
            where TDisposable : IDisposable
        {
            for (var iteration = 0; iteration < MaxRetries; iteration++)
            {
                TDisposable stream = default(TDisposable);
                try
                {
                    stream = streamFactory();
                    return actionToRetry(stream);
                }
                catch (Exception e)
                {
                    if (IsCriticalException(e, iteration))
                    {
                        return exceptionHandling(e);
                    }

                    LogWarningAndWaitAfterFailure(iteration, e);
                }
                finally
                {
                    stream?.Dispose();
                }
            }
            return default(TOut);
        }

        /// <summary>
        /// Lets the Try methods, which have no formatter, share the string-based warning path.
        /// </summary>
        private void LogWarningAndWaitAfterFailure(int iteration, Exception exception)
        {
            var warningMessage = exception?.ToString();
            LogWarningAndWaitAfterFailure(iteration, warningMessage);
        }

        private void LogWarningAndWaitAfterFailure(int iteration, string message)
        {
            // For MaxRetries 7 and iteration 0 the warning begins "Retry 1/7 failed: ".
            var loggedFailure = GetWarningPrefix(iteration) + message;
            logger?.Warning(loggedFailure);
            var sleepTime = CalculateSleepTimeAfterFailure(iteration);
            // Blocks the calling thread, so the policy's waits add straight to the caller's
            // latency.
            Thread.Sleep(sleepTime);
        }

        private bool IsCriticalException(Exception exception, int iteration)
        {
            // EvaluateRetry is checked even on the last attempt; for MaxRetries 7, iteration 6 is
            // final whatever it returns.
            return !EvaluateRetry(exception) || iteration >= maxRetryIndex;
        }

        protected string GetWarningPrefix(int i)
        {
            return $"Retry {i + 1}/{MaxRetries} failed: ";
        }

        private void LogError(string message)
        {
            // Gives, for example, "Operation failed after 7 retries. Error: ..." with the default
            // formatter.
            string errorMessage = errorPrefix + message;
            logger?.Error(errorMessage);
        }

        protected string DefaultErrorFormatter(Exception ex)
        {
            return $"Error: {ex}";
        }

        protected string DefaultErrorFormatterWithParam<T>(Exception ex, T parameter)
        {
            return $"Parameter: {parameter}, Error: {ex}";
        }
    }
}
