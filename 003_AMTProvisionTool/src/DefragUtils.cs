using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace AMTProvisionTool
{
    /// <summary>
    /// Where a file lies on its volume, from the file system's extent list
    /// (FSCTL_GET_RETRIEVAL_POINTERS): the firmware reads Setup.bin from the key by cluster.
    /// </summary>
    public static class DefragUtils
    {
        const uint FSCTL_GET_RETRIEVAL_POINTERS = 0x00090073;
        const int ERROR_MORE_DATA = 234;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle device, uint code, ref long startingVcn, int inSize,
            byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

        /// <summary>
        /// Returns the number of extents beyond the first (0: the file is in one piece, -1: the
        /// extents could not be read) and sets mainOffset to the first cluster of the file, counted
        /// from 1 (1: the file starts at the first cluster of the volume's data area).
        /// </summary>
        public static int GetClusterUsageInfo(string path, ref int mainOffset)
        {
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long startingVcn = 0;
                byte[] buffer = new byte[16 + 16 * 256];
                int returned;
                if (!DeviceIoControl(file.SafeFileHandle, FSCTL_GET_RETRIEVAL_POINTERS, ref startingVcn, 8,
                    buffer, buffer.Length, out returned, IntPtr.Zero) && Marshal.GetLastWin32Error() != ERROR_MORE_DATA)
                {
                    return -1;
                }
                // RETRIEVAL_POINTERS_BUFFER: ExtentCount, StartingVcn, then { NextVcn, Lcn } pairs.
                int extents = BitConverter.ToInt32(buffer, 0);
                if (extents == 0)
                    return -1;
                mainOffset = (int)BitConverter.ToInt64(buffer, 24) + 1;
                return extents - 1;
            }
        }
    }
}
