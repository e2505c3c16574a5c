/*
 * Checks LogFactory's one-time setup inside a new application domain, so static state set by other
 * tests cannot hide the uninitialized case. The callback stores two things as domain data: the
 * message thrown when IO is read before Initialize, and whether IO afterwards returns the exact
 * logger passed in. The test reads both back, then unloads the domain in finally.
 */
using System;
using BraroTec.ProcessingService.Common.Logging;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class LogFactoryTests
    {
        /// <summary>
        /// Runs in a new application domain, where LogFactory has not been initialized yet.
        /// </summary>
        private static void InitializeInFreshDomain()
        {
            var domain = AppDomain.CurrentDomain;
            try
            {
                // Reading IO before Initialize is expected to throw, with a message that names
                // Initialize.
                var unused = LogFactory.IO;
            }
            catch (Exception e)
            {
                domain.SetData("before", e.Message);
            }

            var logger = new TestLogger();
            LogFactory.Initialize(logger);
            // Only a plain boolean and a string are stored, so both can be read back from the
            // test's own domain.
            domain.SetData("after", ReferenceEquals(logger, LogFactory.IO));
        }

        [Fact]
        public void IoIsTheInitializedLoggerAndThrowsBeforeInitialize()
        {
            var domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(InitializeInFreshDomain);

                Assert.Contains(nameof(LogFactory.Initialize), (string)domain.GetData("before"));
                Assert.True((bool)domain.GetData("after"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
