/*
 * Checks that ComputerInfoHelper.GetTotalRamSizeInKiloBytes equals the MemTotal figure of
 * /proc/meminfo, which the test parses itself as a double.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class ComputerInfoHelperTests
    {
        [Fact]
        public void TotalRamIsMemTotalOfProcMeminfo()
        {
            var memTotalLine = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            // Splitting "MemTotal:       24567890 kB" on spaces and dropping empty entries gives
            // "MemTotal:", "24567890" and "kB", so index 1 holds the number.
            var expected = double.Parse(memTotalLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)[1]);

            Assert.Equal(expected, ComputerInfoHelper.GetTotalRamSizeInKiloBytes());
        }
    }
}
