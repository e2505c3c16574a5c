/*
 * Checks network-drive detection: a UNC path counts as being on a network drive, while the temp
 * folder does not. The root of the temp folder is neither listed in Drives.NetworkDrivesName nor
 * reported as disconnected.
 */
using System.IO;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class DrivesTests
    {
        [Fact]
        public void NetworkDrivesAndPathsOnThem()
        {
            var root = Path.GetPathRoot(Path.GetTempPath());

            Assert.DoesNotContain(root, Drives.NetworkDrivesName);
            Assert.True(DriveUtils.IsOnNetworkDrive(@"\\server\share\file.txt"));
            Assert.False(DriveUtils.IsOnNetworkDrive(Path.GetTempPath()));
            Assert.False(DriveUtils.HasNetworkDriveBecomeDisconneted(root));
        }
    }
}
