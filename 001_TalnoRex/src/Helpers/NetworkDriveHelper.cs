/*
 * Resolves a path on a mapped drive to its UNC form. It asks WNetGetConnection for the drive's
 * remote name and appends the rest of the path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
    public class NetworkDriveHelper
    {
        private enum ErrorCode
        {
            SUCCESS = 0,
            ERROR_BAD_DEVICE = 1200,
            ERROR_NOT_CONNECTED = 2250,
            ERROR_MORE_DATA = 234,
            ERROR_CONNECTION_UNAVAIL = 1201,
            ERROR_NO_NETWORK = 1222,
            ERROR_EXTENDED_ERROR = 1208,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
        }

        [DllImport("mpr.dll",
            CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// One static builder with capacity 512 is reused by every call and cleared first each
        /// time.
        /// </summary>
        private static StringBuilder sb = new StringBuilder(512);
        public static bool IsNetworkDrive(string driveOrPath, out string actualnetworkPath)
        {
            string driveRoot;
            var fullDriveName = new ZlpDirectoryInfo(driveOrPath);
            // Example: "Z:\data\x" has root "Z:\", stripped to "Z:", which leaves "\data\x" once
            // "Z:" is removed from the path below.
            driveRoot = Directory.GetDirectoryRoot(driveOrPath).Replace("\\", "");

            var pathBehindroot = fullDriveName.OriginalPath.Replace(driveRoot, "");

            actualnetworkPath = null;

            sb.Clear();
            int length = sb.Capacity;
            // Any non-zero result, such as for a local or unmapped drive, returns false with
            // actualnetworkPath null.
            if (WNetGetConnection(driveRoot, sb, ref length) != 0)
            {
                return false;
            }
            // Example: with Z: mapped to \\srv\share, the result is \\srv\share\data\x.
            actualnetworkPath = sb.ToString() + pathBehindroot;
            return true;
        }
    }
}
