/*
 * Managed mirror of the shell's file-information structure; the two strings are inline fixed
 * buffers of 260 and 80 characters.
 */
using System;
using System.Runtime.InteropServices;

namespace SyncManager.Helper
{
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
