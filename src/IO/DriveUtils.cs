/*
 * Classifies paths and drive roots against the network drive names captured by Drives.
 */
using System.IO;
using System.Linq;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class DriveUtils
    {
        public static bool HasNetworkDriveBecomeDisconneted(string driveName)
        {
            var driveIsNetworkDrive = Drives.NetworkDrivesName.Contains(driveName);

            if (driveIsNetworkDrive)
            {
                // A drive counts as disconnected only when it was a ready network drive when
                // Drives was initialized and its root no longer exists.
                var networkDriveIsDisconnected = !Directory.Exists(driveName);

                return networkDriveIsDisconnected;
            }

            return false;
        }

        public static bool IsOnNetworkDrive(string path)
        {
            // A \\ prefix marks a UNC path, which counts as network without any lookup.
            if (path.StartsWith("\\\\"))
            {
                return true;
            }

            var driveName = Path.GetPathRoot(path);
            return Drives.NetworkDrivesName.Contains(driveName);
        }
    }
}
