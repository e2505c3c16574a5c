/*
 * Tests the retry policies. An attempt is repeated until it succeeds or reaches the retry limit,
 * and only exceptions accepted by the policy's predicate are retried. Each failed retry logs a
 * warning, the final failure logs an error, and the wait delegate is asked for every pause. Every
 * loop style (action, function, with a parameter, with a disposable made per attempt) and every
 * fallback style (with or without the policy's logger) runs through the same scenarios by name.
 * xUnit creates a new instance for each test, so logger and waits start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using BraroTec.ProcessingService.Common.ErrorHandling;
using BraroTec.ProcessingService.Common.Logging;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class RetryPolicyTests
    {
        /// <summary>
        /// A logger per test, whose Warnings and Errors lists the assertions count.
        /// </summary>
        private readonly TestLogger logger = new TestLogger();
        /// <summary>
        /// The indexes passed to the wait delegate, in the order it was called.
        /// </summary>
        private readonly List<int> waits = new List<int>();

        /// <summary>
        /// Retries IOException only, with no wait; the waits asked for are kept.
        /// </summary>
        private RetryPolicy NoWaitPolicy(int maxRetries)
        {
            return new RetryPolicy(maxRetries, e => e is IOException,
                i => { waits.Add(i); return TimeSpan.Zero; }, logger);
        }

        /// <summary>
        /// An attempt that throws IOException "1", "2", … for its first failures, then returns 42.
        /// </summary>
        private static Func<int> FailingTimes(int failures)
        {
            // attempts is captured by the closure, so each returned delegate counts only its own
            // calls. FailingTimes(2) throws "1", then "2", then returns 42.
            var attempts = 0;
            return () =>
            {
                if (++attempts <= failures)
                {
                    throw new IOException(attempts.ToString());
                }
                return 42;
            };
        }

        /// <summary>
        /// Records whether Dispose ran, so the tests can check that every created disposable was
        /// released.
        /// </summary>
        private class Disposable : IDisposable
        {
            public bool Disposed { get; private set; }

            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void IoRetryPolicyRetriesIoFailuresAndLogs()
        {
            LogFactory.Initialize(TestLogger.Shared);
            // IoRetryPolicy.Default allows seven retries.
            Assert.Equal(7, IoRetryPolicy.Default.MaxRetries);

            var policy = new IoRetryPolicy(2, logger);
            // One failure followed by success yields 42 and a single warning beginning "Retry 1/2
            // failed: ".
            Assert.Equal(42, policy.Get(FailingTimes(1)));
            Assert.StartsWith("Retry 1/2 failed: ", Assert.Single(logger.Warnings));

            var withBase = new IoRetryPolicy(2, logger, 1);
            // Every attempt fails, so after the limit of 2 the IOException escapes and exactly one
            // error is logged.
            Assert.Throws<IOException>(() => withBase.Execute(() => throw new IOException()));
            Assert.StartsWith("Operation failed after 2 retries. ", Assert.Single(logger.Errors));
        }

        [Theory]
        [InlineData(typeof(IOException), true)]
        [InlineData(typeof(UnauthorizedAccessException), true)]
        [InlineData(typeof(COMException), true)]
        [InlineData(typeof(InvalidOperationException), true)]
        [InlineData(typeof(ArgumentException), false)]
        [InlineData(typeof(FormatException), false)]
        public void IoRetryPolicyRetriesOnlyIoTypeExceptions(Type exceptionType, bool retried)
        {
            var attempts = 0;
            var policy = new IoRetryPolicy(2, logger);

            Assert.Throws(exceptionType, () => policy.Execute(() =>
            {
                attempts++;
                throw (Exception)Activator.CreateInstance(exceptionType);
            }));

            // With a limit of 2, a retried type runs twice and logs one warning after the first
            // failure. Any other type runs once and logs no warning.
            Assert.Equal(retried ? 2 : 1, attempts);
            Assert.Equal(retried ? 1 : 0, logger.Warnings.Count);
        }

        [Fact]
        public void RetryPolicyTakesDecisionAndWaitsFromDelegates()
        {
            var evaluated = new List<Exception>();
            var policy = new RetryPolicy(3, e => { evaluated.Add(e); return e is IOException; },
                i => { waits.Add(i); return TimeSpan.Zero; }, logger);

            // Two failures and then success: the predicate sees both exceptions, and the wait
            // delegate gets indexes 0 and 1.
            Assert.Equal(42, policy.Get(FailingTimes(2)));
            Assert.Equal(new[] { "1", "2" }, evaluated.ConvertAll(e => e.Message));
            Assert.Equal(new[] { 0, 1 }, waits);

            // The FormatException is shown to the predicate once, rejected and rethrown without
            // any wait.
            Assert.Throws<FormatException>(() => policy.Execute(() => throw new FormatException()));
            Assert.Equal(3, evaluated.Count);
            Assert.Equal(2, waits.Count);
        }

        [Fact]
        public void DisposableRetriesUseAndDisposeANewOneEachAttempt()
        {
            var policy = NoWaitPolicy(3);
            var created = new List<Disposable>();
            Func<Disposable> factory = () => { var d = new Disposable(); created.Add(d); return d; };

            var execute = FailingTimes(2);
            // Two failures and then success make three attempts, and each attempt uses a new
            // disposable from the factory.
            policy.ExecuteAndDispose(factory, d => execute());
            Assert.Equal(3, created.Count);

            var get = FailingTimes(2);
            Assert.Equal(42, policy.GetAndDispose(factory, d => get()));
            Assert.Equal(6, created.Count);
            // All six disposables from both calls must be disposed, including those of the failed
            // attempts.
            Assert.All(created, d => Assert.True(d.Disposed));
        }

        public static readonly TheoryData<string> Loops = new TheoryData<string>
        {
            "Execute", "ExecuteWithParameter", "Get", "GetWithParameter", "ExecuteAndDispose", "GetAndDispose"
        };

        /// <summary>
        /// Each loop style wraps the same attempt. The Get styles return 0, and the styles with a
        /// parameter pass 0.
        /// </summary>
        private static void RunLoop(string loop, RetryPolicyBase policy, Action attempt)
        {
            Func<Disposable> factory = () => new Disposable();
            switch (loop)
            {
                case "Execute": policy.Execute(attempt); break;
                case "ExecuteWithParameter": policy.Execute(p => attempt(), 0); break;
                case "Get": policy.Get(() => { attempt(); return 0; }); break;
                case "GetWithParameter": policy.Get<int, int>(p => { attempt(); return p; }, 0); break;
                case "ExecuteAndDispose": policy.ExecuteAndDispose(factory, d => attempt()); break;
                case "GetAndDispose": policy.GetAndDispose(factory, d => { attempt(); return 0; }); break;
            }
        }

        [Theory]
        [MemberData(nameof(Loops))]
        public void RetryableFailureIsTriedMaxRetriesTimesThenRethrownAndLogged(string loop)
        {
            var attempts = 0;

            // With a limit of 3 there are three attempts, a warning after each of the first two,
            // and one error when the last attempt fails.
            Assert.Throws<IOException>(() => RunLoop(loop, NoWaitPolicy(3), () => { attempts++; throw new IOException(); }));

            Assert.Equal(3, attempts);
            Assert.Equal(2, logger.Warnings.Count);
            Assert.Single(logger.Errors);
        }

        [Theory]
        [MemberData(nameof(Loops))]
        public void NonRetryableFailureIsRethrownAtOnce(string loop)
        {
            var attempts = 0;

            // A rejected exception ends the loop at the first attempt, with no wait and no warning
            // but still one error.
            Assert.Throws<FormatException>(() => RunLoop(loop, NoWaitPolicy(3), () => { attempts++; throw new FormatException(); }));

            Assert.Equal(1, attempts);
            Assert.Empty(waits);
            Assert.Empty(logger.Warnings);
            Assert.Single(logger.Errors);
        }

        public static readonly TheoryData<string> Fallbacks = new TheoryData<string>
        {
            "TryExecute", "TryExecuteWithLogger", "TryGet", "TryGetWithLogger",
            "TryExecuteAndDispose", "TryExecuteAndDisposeWithLogger", "TryGetAndDispose"
        };

        /// <summary>
        /// Runs attempt through one fallback loop; the handler's exception goes to handled, and a
        /// handler that takes a logger must get the policy's.
        /// </summary>
        private object RunFallback(string loop, RetryPolicyBase policy, Func<int> attempt, List<Exception> handled)
        {
            Func<Disposable> factory = () => new Disposable();
            Action run = () => attempt();
            switch (loop)
            {
                case "TryExecute": return policy.TryExecute(run, e => handled.Add(e));
                // handled gets null when the handler receives a logger other than the policy's,
                // which makes the later Message check fail.
                case "TryExecuteWithLogger": return policy.TryExecute(run, (e, log) => handled.Add(log == logger ? e : null));
                case "TryGet": return policy.TryGet(attempt, e => { handled.Add(e); return -1; });
                case "TryGetWithLogger": return policy.TryGet(attempt, (e, log) => { handled.Add(log == logger ? e : null); return -1; });
                case "TryExecuteAndDispose": return policy.TryExecuteAndDispose(factory, d => run(), e => handled.Add(e));
                case "TryExecuteAndDisposeWithLogger": return policy.TryExecuteAndDispose(factory, d => run(), (e, log) => handled.Add(log == logger ? e : null));
                default: return policy.TryGetAndDispose(factory, d => attempt(), e => { handled.Add(e); return -1; });
            }
        }

        [Theory]
        [MemberData(nameof(Fallbacks))]
        public void FallbackReturnsFalseOrHandlerValueGivenOnlyTheFinalException(string loop)
        {
            var handled = new List<Exception>();

            // FailingTimes(5) with a limit of 3 fails every attempt, so only the third exception,
            // "3", may reach the handler.
            var result = RunFallback(loop, NoWaitPolicy(3), FailingTimes(5), handled);

            Assert.Equal("3", Assert.Single(handled).Message);
            // On failure, the Try actions return false and the Try functions return the handler's
            // -1.
            Assert.True(result.Equals(false) || result.Equals(-1));
        }

        [Theory]
        [MemberData(nameof(Fallbacks))]
        public void FallbackSucceedsAfterFailures(string loop)
        {
            var handled = new List<Exception>();

            // Two failures fit within three attempts, so the handler is never called and the
            // result is true or 42.
            var result = RunFallback(loop, NoWaitPolicy(3), FailingTimes(2), handled);

            Assert.Empty(handled);
            Assert.True(result.Equals(true) || result.Equals(42));
        }

        [Fact]
        public void DisposableIsDisposedWhenTheActionThrowsAndNotMadeWhenTheFactoryThrows()
        {
            var policy = NoWaitPolicy(3);
            var disposable = new Disposable();

            // The disposable is still released when the action throws an exception that is not
            // retried.
            Assert.Throws<FormatException>(() => policy.ExecuteAndDispose(() => disposable, d => throw new FormatException()));
            Assert.True(disposable.Disposed);

            // When the factory itself throws, no disposable exists and the factory's IOException
            // escapes after the retries.
            Assert.Throws<IOException>(() => policy.GetAndDispose<Disposable, int>(() => throw new IOException(), d => 0));
            // In the Try form, a factory failure goes to the handler and the call returns false.
            Assert.False(policy.TryExecuteAndDispose<Disposable>(() => throw new FormatException(), d => { }, e => { }));
        }
    }
}
