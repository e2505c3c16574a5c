/*
 * Takes a one-time snapshot, at type initialization, of the names of network drives that were
 * ready then (for example Z:\), stored in a case-insensitive set. Drives that are mapped or
 * reconnected later are not added.
 */
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class Drives
    {
        public static IImmutableSet<string> NetworkDrivesName { get; }

        static Drives()
        {
            var drives = DriveInfo.GetDrives();
            var networkDriveNames = drives.Where(x => x.IsReady && x.DriveType == DriveType.Network)
                .Select(x => x.Name)
                .ToArray();
            NetworkDrivesName = ImmutableHashSet.Create(
                StringComparer.InvariantCultureIgnoreCase,
                networkDriveNames);
        }
    }
}
