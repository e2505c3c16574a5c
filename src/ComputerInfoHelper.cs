/*
 * Reads the machine's total visible physical memory from the WMI Win32_OperatingSystem class and
 * returns it as a double. It throws when no result carries a numeric value.
 */
using System;
using System.Management;

namespace BraroTec.ProcessingService.Common
{
    public static class ComputerInfoHelper
    {
        /// <summary>
        /// Based on :
        ///  http://stackoverflow.com/a/6776385
        /// </summary>
        public static double GetTotalRamSizeInKiloBytes()
        {
            var wql = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            using (var searcher = new ManagementObjectSearcher(wql))
            using (var results = searcher.Get())
            {
                // The loop returns on the first object whose TotalVisibleMemorySize is a non-null
                // value of one of the listed numeric types. Other objects are skipped, and an
                // empty result set falls through to the exception.
                foreach (ManagementObject result in results)
                {
                    using (result)
                    {
                        var value = result?["TotalVisibleMemorySize"];

                        if (value != null)
                        {
                            if (value is UInt64 || value is Int32 || value is UInt32 ||
                                value is Single || value is Double)
                            {
                                return Convert.ToDouble(value);
                            }
                        }
                    }
                }
            }
            throw new Exception("Could not determine total RAM size.");
        }
    }
}
