/*
 * Reads and writes an application's uninstall entry under HKEY_LOCAL_MACHINE, checking both the
 * 32-bit and 64-bit registry views. GetUninstallKey chooses one entry, which GetInstallationPath
 * reads and UpdateDisplayVersion writes to.
 */
using Microsoft.Win32;

namespace NordaZa {
    public static class Api {

        private const string RegistryEntryUninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string DisplayVersion = "DisplayVersion";
        private const string InstallLocation = "InstallLocation";

        // Gets the installation path
        public static string GetInstallationPath(string registryId) {
            // Null when neither view yields a usable entry; an entry lacking InstallLocation gives
            // an empty string instead.
            RegistryKey key = GetUninstallKey(registryId);
            if (key == null) return null;
            return GetInstallLocation(key);
        }

        // Updates the displayed version
        public static bool UpdateDisplayVersion(string registryId, string version) {
            try {
                // Opened writable so SetValue can succeed; any exception, such as a failed open or
                // write, returns false.
                RegistryKey key = GetUninstallKey(registryId, true);
                if (key == null) return false;
                key.SetValue(DisplayVersion, version);
                key.Close();
                return true;
            } catch (System.Exception) {
                return false;
            }
        }

        public static string GenerateIdFromAppId(string appId) {
            // For appId "X" the key name is "AbAppId-X_is1".
            return "AbAppId-" + appId + "_is1";
        }

        private static RegistryKey GetUninstallKey(string id, bool write = false) {
            RegistryKey keyx32 = GetProgramKey(RegistryView.Registry32, id, write);
            RegistryKey keyx64 = GetProgramKey(RegistryView.Registry64, id, write);

            if (keyx32 != null && keyx64 == null) return keyx32;
            if (keyx32 == null && keyx64 != null) return keyx64;

            // With both entries present, one whose DisplayVersion parses as a number beats one
            // that doesn't; if both parse the larger wins, so 2.1 against 2.0 picks the 32-bit
            // key, and a tie goes to 64-bit. Neither parsing gives null.
            if (keyx32 != null && keyx64 != null) {
                double v32, v64;

                bool v32f = GetVersion(keyx32, out v32);
                bool v64f = GetVersion(keyx64, out v64);

                if (v32f && !v64f) return keyx32;
                if (!v32f && v64f) return keyx64;
                if (v32f && v64f) return v32 > v64 ? keyx32 : keyx64;
            }

            return null;
        }

        private static bool GetVersion(RegistryKey key, out double value) {
            return double.TryParse(key.GetValue(DisplayVersion, "").ToString(), out value);
        }

        private static string GetInstallLocation(RegistryKey key) {
            return key.GetValue(InstallLocation, "").ToString();
        }

        private static RegistryKey GetProgramKey(RegistryView view, string id, bool write) {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view)
                .OpenSubKey(RegistryEntryUninstall, write)?.OpenSubKey(id, write);
        }
    }
}
