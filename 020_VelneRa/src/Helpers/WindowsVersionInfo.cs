/*
 * Builds a readable description of the running Windows version once, in a static constructor, and
 * exposes it through VersionString and Version. The platform, major and minor numbers from
 * Environment.OSVersion pick a known release; any combination not matched keeps unknownVersion and
 * gets an Unknown label. Bitness is decided by asking the kernel for the WOW64 system directory,
 * which exists only on 64-bit Windows, and is appended together with the revision and any service
 * pack.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VelneRa.Helpers
{
    internal static class WindowsVersionInfo
    {
        /// <summary>
        /// Buffer length for the directory path, matching the classic Windows path limit.
        /// </summary>
        private const int MaxPath = 260;

        /// <summary>
        /// Set by the static constructor to a value such as "Windows 7, x64bit, Revision n", plus a
        /// service pack part when one is reported.
        /// </summary>
        public static string VersionString = "";
        public static WindowsVersion Version = WindowsVersion.unknownVersion;

        /// <summary>
        /// Runs once before any member is first used, so both fields are filled before a caller can
        /// read them.
        /// </summary>
        static WindowsVersionInfo()
        {
            var os = Environment.OSVersion;
            switch (os.Platform)
            {
                // In the 9x family, minor 10 is 98 and minor 90 is Me; any other minor leaves the
                // defaults.
                case PlatformID.Win32Windows:
                    if (os.Version.Minor == 10)
                    {
                        VersionString = "Windows 98";
                        Version = WindowsVersion.Win98;
                    }
                    if (os.Version.Minor == 90)
                    {
                        VersionString = "Windows Me";
                        Version = WindowsVersion.WinME;
                    }
                    break;
                // In the NT family, major 4, major 5 with minor 0 to 2 and major 6 with minor 0 to
                // 3 are recognised; for example, 6.1 gives Windows 7. Any other pair, including
                // major 10, stays unknown.
                case PlatformID.Win32NT:
                    if (os.Version.Major == 4)
                    {
                        VersionString = "Windows NT 4.0";
                        Version = WindowsVersion.WinNT;
                    }
                    if (os.Version.Major == 5)
                        switch (os.Version.Minor)
                        {
                            case 0:
                                VersionString = "Windows 2000";
                                Version = WindowsVersion.Win2000;
                                break;
                            case 1:
                                VersionString = "Windows XP";
                                Version = WindowsVersion.WinXP;
                                break;
                            case 2:
                                VersionString = "Windows Server 2003";
                                Version = WindowsVersion.WinServer2003;
                                break;
                        }
                    if (os.Version.Major == 6)
                    {
                        if (os.Version.Minor == 0)
                        {
                            VersionString = "Windows Vista";
                            Version = WindowsVersion.WinVista;
                        }
                        else if (os.Version.Minor == 1)
                        {
                            VersionString = "Windows 7";
                            Version = WindowsVersion.Win7;
                        }
                        else if (os.Version.Minor == 2)
                        {
                            VersionString = "Windows 8";
                            Version = WindowsVersion.Win8;
                        }
                        else if (os.Version.Minor == 3)
                        {
                            VersionString = "Windows 8.1";
                            Version = WindowsVersion.Win81;
                        }
                    }

                    break;
            }

            // The suffixes below are added even for an unknown version, after the placeholder
            // label is set.
            if (VersionString == "") VersionString = "Unknown Windows-Version";
            // Appends the enum member name, x64bit or x32bit.
            VersionString += ", " + Bitness();
            VersionString += ", Revision " + os.Version.Revision;
            if (!string.IsNullOrEmpty(os.ServicePack)) VersionString += ", Service Pack: " + os.ServicePack;
        }

        /// <summary>
        /// Returns the length of the WOW64 system directory path, or zero when the call fails, as
        /// it does on 32-bit Windows.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemWow64Directory(
            [Out] StringBuilder lpBuffer,
            uint uSize
        );

        /// <summary>
        /// Reports the operating system's bitness, not the process's: a 32-bit process on 64-bit
        /// Windows still gets x64bit.
        /// </summary>
        internal static WindowsVersionBitness Bitness()
        {
            var pathSize = GetSystemWow64Directory(new StringBuilder(MaxPath), MaxPath);
            if (pathSize > 0) return WindowsVersionBitness.x64bit;
            return WindowsVersionBitness.x32bit;
        }

        /// <summary>
        /// Same test as Bitness, returned as a bool.
        /// </summary>
        internal static bool is64bit()
        {
            var pathSize = GetSystemWow64Directory(new StringBuilder(MaxPath), MaxPath);
            if (pathSize > 0)
                return true;
            return false;
        }
    }
}
