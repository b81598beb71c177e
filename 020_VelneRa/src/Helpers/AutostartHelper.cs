/*
 * Maps each AutorunType to where its startup entries live in the registry: the hive in ParentKeys,
 * the subkey path in RegistryPath and, for six types, a named value in RegistryValue. Disabled
 * entries go to a sibling location named AutorunsDisabled. For registry entries that is a child
 * subkey below the path; for startup folders it is a subfolder of the folder that FolderPathOfItem
 * reads. The other two tables relate types to each other: one lists the user-hive registry types,
 * the other pairs each type with a counterpart in the opposite hive. The three single-table
 * lookups, RootKeyOfItem, RegistryPathOfItem and RegistryValueOfItem, return null for a type
 * missing from their table rather than throwing.
 */
using VelneRa.Enums;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace VelneRa.Helpers
{
    public static class AutostartHelper
    {
        /// <summary>
        /// Name of the child subkey or subfolder that holds disabled entries, appended by both
        /// RegistryPathOfItem and FolderPathOfItem.
        /// </summary>
        private const string AutorunsDisabled = "AutorunsDisabled";

        /// <summary>
        /// Reads a folder path from the registry value mapped to the type. For example, UserAutorun
        /// reads the Startup value under the current user's User Shell Folders key; with enabled
        /// false, the AutorunsDisabled subfolder of that path is returned. The type must have a
        /// ParentKeys entry, because the hive is used without a null check.
        /// </summary>
        public static string FolderPathOfItem(AutorunType type, bool enabled)
        {
            var parent = RootKeyOfItem(type);
            // The key is always opened at its enabled path, since disabled folder entries are told
            // apart by the folder, not by the registry location.
            var path = RegistryPathOfItem(type, true);
            // Null for types without a RegistryValue entry; GetValue(null) then reads the key's
            // default value.
            var value = RegistryValueOfItem(type);
            var registryKey = parent.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
            // A missing key gives an empty string, while a missing value gives null when enabled
            // is true.
            if (registryKey == null) return "";
            var folderPath = (string) registryKey.GetValue(value);
            if (enabled) return folderPath;
            // A null path is treated as empty, so the result is then just the relative name
            // AutorunsDisabled.
            return Path.Combine(folderPath ?? "", AutorunsDisabled);
        }

        public static RegistryKey RootKeyOfItem(AutorunType type)
        {
            if (ParentKeys.ContainsKey(type)) return ParentKeys[type];
            return null;
        }

        /// <summary>
        /// Types with a User prefix and UserAutorun map to the current user hive, and all the rest
        /// to the local machine hive. Paired User and Local types share one path in RegistryPath,
        /// so this hive is what separates them.
        /// </summary>
        internal static readonly Dictionary<AutorunType, RegistryKey> ParentKeys =
            new Dictionary<AutorunType, RegistryKey>
            {
                {AutorunType.UserRun, Registry.CurrentUser},
                {AutorunType.UserRunOnce, Registry.CurrentUser},
                {AutorunType.LocalRun, Registry.LocalMachine},
                {AutorunType.LocalRunOnce, Registry.LocalMachine},
                {AutorunType.LocalRunOnceEx, Registry.LocalMachine},
                {AutorunType.LocalServices, Registry.LocalMachine},
                {AutorunType.LocalServicesOnce, Registry.LocalMachine},
                {AutorunType.LocalRunWow6432, Registry.LocalMachine},
                {AutorunType.LocalRunOnceWow6432, Registry.LocalMachine},
                {AutorunType.UserSpecialRun, Registry.CurrentUser},
                {AutorunType.UserSpecialLoad, Registry.CurrentUser},
                {AutorunType.LocalSpecialRun, Registry.LocalMachine},
                {AutorunType.LocalSpecialLoad, Registry.LocalMachine},
                {AutorunType.UserPolicies, Registry.CurrentUser},
                {AutorunType.LocalPolicies, Registry.LocalMachine},
                {AutorunType.UserAutorun, Registry.CurrentUser},
                {AutorunType.AllUsersAutorun, Registry.LocalMachine},
            };

        /// <summary>
        /// Returns the subkey path under the type's hive, with the AutorunsDisabled child appended
        /// when enabled is false. For example, UserRun then gives
        /// Software\Microsoft\Windows\CurrentVersion\Run\AutorunsDisabled.
        /// </summary>
        public static string RegistryPathOfItem(AutorunType type, bool enabled)
        {
            if (RegistryPath.ContainsKey(type))
            {
                if (!enabled) return RegistryPath[type] + $"\\{AutorunsDisabled}";
                return RegistryPath[type];
            }

            return null;
        }

        /// <summary>
        /// Holds the same 17 types as ParentKeys. The four Special types share the Windows NT
        /// Windows key and differ only by the value name from RegistryValue, and the two Autorun
        /// types share User Shell Folders.
        /// </summary>
        internal static readonly Dictionary<AutorunType, string> RegistryPath = new Dictionary<AutorunType, string>
        {
            {AutorunType.UserRun, @"Software\Microsoft\Windows\CurrentVersion\Run"},
            {AutorunType.UserRunOnce, @"Software\Microsoft\Windows\CurrentVersion\RunOnce"},
            {AutorunType.LocalRun, @"Software\Microsoft\Windows\CurrentVersion\Run"},
            {AutorunType.LocalRunOnce, @"Software\Microsoft\Windows\CurrentVersion\RunOnce"},
            {AutorunType.LocalRunOnceEx, @"Software\Microsoft\Windows\CurrentVersion\RunOnceEx"},
            {AutorunType.LocalServices, @"Software\Microsoft\Windows\CurrentVersion\RunServices"},
            {AutorunType.LocalServicesOnce, @"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce"},
            {AutorunType.LocalRunWow6432, @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"},
            {AutorunType.LocalRunOnceWow6432, @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce"},
            {AutorunType.UserSpecialRun, @"Software\Microsoft\Windows NT\CurrentVersion\Windows"},
            {AutorunType.UserSpecialLoad, @"Software\Microsoft\Windows NT\CurrentVersion\Windows"},
            {AutorunType.LocalSpecialRun, @"Software\Microsoft\Windows NT\CurrentVersion\Windows"},
            {AutorunType.LocalSpecialLoad, @"Software\Microsoft\Windows NT\CurrentVersion\Windows"},
            {AutorunType.UserPolicies, @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run"},
            {AutorunType.LocalPolicies, @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run"},
            {AutorunType.UserAutorun, @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"},
            {AutorunType.AllUsersAutorun, @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"},
        };

        internal static string RegistryValueOfItem(AutorunType id)
        {
            if (RegistryValue.ContainsKey(id)) return RegistryValue[id];
            return null;
        }

        /// <summary>
        /// Only six types appear here, those whose data sits in one named value of a shared key;
        /// the other eleven get null.
        /// </summary>
        internal static Dictionary<AutorunType, string> RegistryValue = new Dictionary<AutorunType, string>
        {
            {AutorunType.LocalSpecialLoad, "load"},
            {AutorunType.LocalSpecialRun, "run"},
            {AutorunType.UserSpecialLoad, "load"},
            {AutorunType.UserSpecialRun, "run"},
            {AutorunType.AllUsersAutorun, "Common Startup"},
            {AutorunType.UserAutorun, "Startup"}
        };

        /// <summary>
        /// The five registry types read from the current user hive; UserAutorun, though also in
        /// that hive, is not listed.
        /// </summary>
        internal static List<AutorunType> OneUserAutorunType = new List<AutorunType>
        {
            AutorunType.UserRun,
            AutorunType.UserRunOnce,
            AutorunType.UserSpecialRun,
            AutorunType.UserSpecialLoad,
            AutorunType.UserPolicies,
        };

        /// <summary>
        /// Pairs each type with a type in the opposite hive. Run, RunOnce, SpecialRun, SpecialLoad
        /// and Policies map both ways, while RunOnceEx, the Services and the Wow6432 types fall
        /// back to UserRun or UserRunOnce with no way back. The two Autorun types have no entry, so
        /// indexing with them throws KeyNotFoundException.
        /// </summary>
        internal static Dictionary<AutorunType, AutorunType> RegistryUserChangeKey = new Dictionary<AutorunType, AutorunType>
        {
            {AutorunType.UserRun, AutorunType.LocalRun},
            {AutorunType.UserRunOnce, AutorunType.LocalRunOnce},
            {AutorunType.LocalRun, AutorunType.UserRun},
            {AutorunType.LocalRunOnce, AutorunType.UserRunOnce},
            {AutorunType.LocalRunOnceEx, AutorunType.UserRunOnce},
            {AutorunType.LocalServices, AutorunType.UserRun},
            {AutorunType.LocalServicesOnce, AutorunType.UserRunOnce},
            {AutorunType.LocalRunWow6432, AutorunType.UserRun},
            {AutorunType.LocalRunOnceWow6432, AutorunType.UserRunOnce},
            {AutorunType.UserSpecialRun, AutorunType.LocalSpecialRun},
            {AutorunType.UserSpecialLoad, AutorunType.LocalSpecialLoad},
            {AutorunType.LocalSpecialRun, AutorunType.UserSpecialRun},
            {AutorunType.LocalSpecialLoad, AutorunType.UserSpecialLoad},
            {AutorunType.UserPolicies, AutorunType.LocalPolicies},
            {AutorunType.LocalPolicies, AutorunType.UserPolicies},
        };
    }
}
