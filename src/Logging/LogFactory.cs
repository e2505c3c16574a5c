/*
 * Holds the process-wide IO logger, which must be set with Initialize before IO is read.
 */
using System;

namespace BraroTec.ProcessingService.Common.Logging
{
    public static class LogFactory
    {
        private static readonly object ioLoggingLock = new object();
        private static ILogger ioLogger;
        /// <summary>
        /// This flag is volatile so that the unlocked check in IO sees a value set by Initialize on
        /// another thread.
        /// </summary>
        private static volatile bool ioLoggerInitialized;

        public static ILogger IO
        {
            get
            {
                if (!ioLoggerInitialized)
                {
                    lock (ioLoggingLock)
                    {
                        if (!ioLoggerInitialized)
                        {
                            throw new Exception($"IO logger is not initialized. You must call {nameof(Initialize)} method first.");
                        }
                    }
                }

                return ioLogger;
            }
        }

        /// <summary>
        /// May be called again to replace the logger; passing null makes IO return null instead of
        /// throwing.
        /// </summary>
        public static void Initialize(ILogger ioLog)
        {
            lock (ioLoggingLock)
            {
                ioLogger = ioLog;
                ioLoggerInitialized = true;
            }
        }
    }
}
