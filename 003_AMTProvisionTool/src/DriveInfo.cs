using System;
using System.Collections.Generic;
using System.Management;

namespace AMTProvisionTool
{
    /// <summary>
    /// A removable USB drive as the USB key page lists it, read through WMI: its drive letter
    /// ("E:"), the size of its volume (0 without media), the capacity and model of the disk.
    /// </summary>
    public class DriveInfo
    {
        public string Name { get; private set; }
        public ulong MaximumSize { get; private set; }
        public ulong MegabyteCapacity { get; private set; }
        public string Model { get; private set; }

        public static IEnumerable<DriveInfo> GetRemovableDrives()
        {
            List<DriveInfo> drives = new List<DriveInfo>();
            using (ManagementObjectSearcher disks = new ManagementObjectSearcher(
                "SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            {
                foreach (ManagementObject disk in disks.Get())
                {
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject volume in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            DriveInfo drive = new DriveInfo();
                            drive.Name = (string)volume["DeviceID"];
                            drive.MaximumSize = Convert.ToUInt64(volume["Size"] ?? 0UL);
                            drive.MegabyteCapacity = Convert.ToUInt64(disk["Size"] ?? 0UL) / (1024 * 1024);
                            drive.Model = (string)disk["Model"];
                            drives.Add(drive);
                        }
                    }
                }
            }
            return drives;
        }
    }
}
