// Stand-in for WMI (System.Management), which this machine lacks. It answers only
// Win32_OperatingSystem, with TotalVisibleMemorySize read from the MemTotal line of /proc/meminfo;
// a query for any other class gives an empty collection.

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Runs a WQL query against this machine.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private const string MemInfoPath = "/proc/meminfo";

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            var words = query.QueryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var fromIndex = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            var className = fromIndex >= 0 && fromIndex + 1 < words.Length ? words[fromIndex + 1] : null;

            if ("Win32_OperatingSystem".Equals(className, StringComparison.OrdinalIgnoreCase))
            {
                objects.Add(new ManagementObject(new Dictionary<string, object>
                {
                    ["TotalVisibleMemorySize"] = ReadMemTotalInKiloBytes()
                }));
            }

            return new ManagementObjectCollection(objects);
        }

        /// <summary>
        /// The stand-in holds no WMI handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The MemTotal line reads like "MemTotal:       24567890 kB".
        /// </summary>
        private static ulong ReadMemTotalInKiloBytes()
        {
            var line = File.ReadLines(MemInfoPath).First(l => l.StartsWith("MemTotal:"));
            var value = line.Substring("MemTotal:".Length).Trim().Split(' ')[0];
            return ulong.Parse(value);
        }
    }
}
