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
            switch (os.Platform)
            {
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
                        var currentVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                        if (currentVersion?.GetValue("CurrentMajorVersionNumber") is int major && major == 10
                            && int.TryParse(currentVersion.GetValue("CurrentBuildNumber") as string, out var build))
                        {
                            VersionString = build >= 22000 ? "Windows 11" : "Windows 10";
                            Version = build >= 22000 ? WindowsVersion.Windows11 : WindowsVersion.Windows10;
                        }
                    }
                    break;
            }

            if (VersionString == "") VersionString = "Unknown Windows-Version";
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
