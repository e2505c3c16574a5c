using System;
using System.Collections.Generic;
using System.IO;
using BraroTec.ProcessingService.Common.Logging;
using Xunit;

// The library keeps its logger and its default retry policy in static fields, so the tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroTec.ProcessingService.Common.Tests
{
    /// <summary>
    /// The tests' own logger, handed to the library as a caller does; it keeps what it is told.
    /// </summary>
    public class TestLogger : ILogger
    {
        /// <summary>
        /// The one logger given to LogFactory, so IoRetryPolicy.Default always holds it.
        /// </summary>
        public static readonly TestLogger Shared = new TestLogger();

        public List<string> Errors { get; } = new List<string>();

        public List<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// Ends a retry loop at its first warning, so a test needn't sit through the waits.
        /// </summary>
        public bool StopAtWarning { get; set; }

        public void Error(string message) => Errors.Add(message);

        public void Info(string message)
        {
        }

        public void Trace(string message)
        {
        }

        public void Warning(string message)
        {
            Warnings.Add(message);
            if (StopAtWarning)
            {
                throw new OperationCanceledException(message);
            }
        }
    }

    /// <summary>
    /// A fresh temporary folder, removed at the end of the test; it hands LogFactory the shared logger.
    /// </summary>
    public class TestFolder : IDisposable
    {
        public TestFolder()
        {
            LogFactory.Initialize(TestLogger.Shared);
            TestLogger.Shared.StopAtWarning = false;
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Combine(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
