/*
 * Native helpers for hard links: kernel32 calls to create a link and delete a file, and a
 * file-identity query that on Windows calls GetFileInformationByHandle and on Unix fills the same
 * structure from fstat. Two handles point at one file when their volume and index fields match.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace TalnoRex.Helpers.HardLink.UnmanagedCode
{
    public static class HardlinkManager
    {
        /// <summary>
        /// SetLastError lets a caller read the Win32 error code through Marshal.GetLastWin32Error
        /// after a false return.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetFileInformationByHandle", SetLastError = true)]
        private static extern bool Win32GetFileInformationByHandle(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [DllImport("libc", SetLastError = true)]
        private static extern int fstat(int fd, byte[] buffer);

        /// <summary>
        /// Off Windows (Mono, where the handle is the file descriptor) device, inode and link count
        /// come from fstat (x86-64 layout of struct stat).
        /// </summary>
        public static bool GetFileInformationByHandle(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return Win32GetFileInformationByHandle(hFile, out lpFileInformation);

            // On failure the caller still gets this zeroed structure together with false.
            lpFileInformation = new BY_HANDLE_FILE_INFORMATION();
            var stat = new byte[144];
            if (fstat((int)hFile.DangerousGetHandle(), stat) != 0)
                return false;
            // The device, inode and link count are each read as 64-bit values at byte offsets 0, 8
            // and 16.
            var inode = BitConverter.ToUInt64(stat, 8);
            // The device id is cut to its low 32 bits; the inode is split into high and low halves
            // below.
            lpFileInformation.VolumeSerialNumber = (uint)BitConverter.ToUInt64(stat, 0);
            lpFileInformation.FileIndexHigh = (uint)(inode >> 32);
            lpFileInformation.FileIndexLow = (uint)inode;
            lpFileInformation.NumberOfLinks = (uint)BitConverter.ToUInt64(stat, 16);
            return true;
        }
    }
}
