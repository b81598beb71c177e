/*
 * Finds the Windows release once, in the static constructor, and keeps it in two public fields:
 * the enum value and a display string that also holds the bitness, the revision and any service
 * pack. Versions 6.1 to 6.3 are mapped directly. From 6.2 on, the registry's major version and
 * build number take over, because the reported version can stay at 6.2.
 */
using System;
using Microsoft.Win32;

namespace AlbeLix.Helper
{
    /// <summary>
    /// The Windows version, found once when first used.
    /// </summary>
    public static class WindowsVersionHelper
    {
        public static string VersionString = "";
        public static WindowsVersion Version = WindowsVersion.unknownVersion;

        static WindowsVersionHelper()
        {
            var os = Environment.OSVersion;
            // The framework runs on Windows 7 (6.1) and later only.
            if (os.Platform == PlatformID.Win32NT)
            {
                if (os.Version.Major == 6)
                {
                    if (os.Version.Minor == 1)
                    {
                        VersionString = "Windows 7";
                        Version = WindowsVersion.Windows7;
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

                // Without a manifest naming Windows 10, the framework reports Windows 10 and 11
                // as 6.2, so the registry decides from 6.2 on. Windows 11 starts at build 22000.
                if (os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor >= 2))
                {
                    // OpenSubKey gives null for a missing key, and the null-conditional read below
                    // treats that as no match.
                    var currentVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                    // Only a DWORD major version of exactly 10 with a build number that parses
                    // counts. Otherwise the 6.x result, or unknownVersion, stays.
                    if (currentVersion?.GetValue("CurrentMajorVersionNumber") is int major && major == 10
                        && int.TryParse(currentVersion.GetValue("CurrentBuildNumber") as string, out var build))
                    {
                        // For example, build 19045 gives Windows 10 and build 22631 gives Windows
                        // 11.
                        VersionString = build >= 22000 ? "Windows 11" : "Windows 10";
                        Version = build >= 22000 ? WindowsVersion.Windows11 : WindowsVersion.Windows10;
                    }
                }
            }

            if (VersionString == "") VersionString = "Unknown Windows-Version";
            // For example, a 64-bit Windows 10 with revision 0 ends up as "Windows 10, x64bit,
            // Revision 0".
            VersionString += ", " + (is64bit() ? "x64bit" : "x32bit");
            VersionString += ", Revision " + os.Version.Revision;
            if (!string.IsNullOrEmpty(os.ServicePack)) VersionString += ", Service Pack: " + os.ServicePack;
        }

        // ReSharper disable once InconsistentNaming
        public static bool is64bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
