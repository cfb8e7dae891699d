/*
 * Finds the mounted drives that sit on physical disks of a given model. It walks WMI from
 * Win32_DiskDrive to its partitions and from each partition to its logical disks, then matches the
 * collected root names against DriveInfo.GetDrives. It returns null when no drive letter is found,
 * and also when any query fails or the token is cancelled, because the cancellation exception is
 * caught along with the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace Ralvidor.CommonData
{
    public class WmiHelper
    {
        // References:
        // http://stackoverflow.com/questions/278201/how-can-i-get-only-the-physical-drives
        // https://msdn.microsoft.com/de-de/library/aa394173(v=vs.85).aspx
        // http://stackoverflow.com/questions/7076912/finding-usb-disk-friendly-name-c-sharp
        public static IEnumerable<DriveInfo> GetDriveInfosByDiskDriveModel(string model, CancellationToken cancellationToken, double timeout = 10.0)
        {
            var driveNames = new List<string>();

            // The timeout applies to each query the searcher runs, not to the whole walk.
            var eOptions = new EnumerationOptions
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            var s = new ManagementObjectSearcher();
            s.Options = eOptions;
            try
            {
                // Backslashes and single quotes are escaped so the model fits inside the quoted
                // WQL string literal.
                var escapedModel = (model ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                s.Query = new ObjectQuery("SELECT DeviceID FROM Win32_DiskDrive WHERE Model='" + escapedModel + "'");

                using (var diskdrives = s.Get())
                {
                    foreach (ManagementObject drive in diskdrives)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Reassigning Query reuses one searcher for every level; each Get runs
                        // whatever query is current at that moment, and its results are enumerated
                        // inside their own using block.
                        s.Query = new ObjectQuery("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + drive["DeviceID"]?.ToString() + "'} WHERE AssocClass=Win32_DiskDriveToDiskPartition");
                        using (var partitions = s.Get())
                        {
                            foreach (ManagementObject partition in partitions)
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                s.Query = new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"]?.ToString() + "'} WHERE AssocClass=Win32_LogicalDiskToPartition");

                                using (var logicaldisks = s.Get())
                                {
                                    foreach (ManagementObject logicaldisk in logicaldisks)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        // A logical disk's DeviceID has no trailing backslash
                                        // while DriveInfo.Name does, so one is added for the later
                                        // match.
                                        var driverLetter = (string)logicaldisk["DeviceID"] + "\\";
                                        driveNames.Add(driverLetter);
                                    }
                                }
                            }
                        }
                    }
                }

                if (driveNames.Count > 0)
                {
                    // GetDrives runs now, but the filter is evaluated lazily whenever the caller
                    // enumerates the result.
                    return DriveInfo.GetDrives().Where(d => driveNames.Contains(d.Name));
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                s?.Dispose();
            }

            return null;
        }
    }
}
