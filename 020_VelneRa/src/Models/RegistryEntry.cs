/*
 * Represents a program started from a registry autorun location, where AutostartHelper supplies
 * the root key, the key path (active or disabled) and, for special types, the value name for each
 * AutorunType. Normal types store one named value per entry. The four special types share a single
 * value holding a space-separated list, which is read and rewritten by InsertToRegistryArray and
 * DeleteFromRegistryArray. Enabling, disabling and changing the user all write the entry at its
 * new location before deleting it at the old one. Path and Arguments are split out of the stored
 * command string by GetPathAndArguments, which the constructor, Clone and EntryExistsSpecial all
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using VelneRa.Base;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;
using Newtonsoft.Json;

namespace VelneRa.Models
{
    public class RegistryEntry : AutostartEntryBase
    {
        public RegistryEntry(AutorunType type, bool autostart, string name, string path)
        {
            AutorunType = type;
            if (autostart)
                Status = Status.Activated;
            else
                Status = Status.Deactivated;
            // Types listed in OneUserAutorunType belong to the current user; every other type
            // counts as all users.
            if (AutostartHelper.OneUserAutorunType.Contains(type))
                StartUser = StartUser.ActualUser;
            else
                StartUser = StartUser.AllUsers;
            Name = name;
            GetPathAndArguments(path, out var newpath, out var arguments);
            Path = newpath;
            Arguments = arguments;

            Location = Location.Registry;
        }

        /// <summary>
        /// Splits a command string at the first .exe. For "\"C:\Tools\app.exe\" -min", trimming
        /// removes the leading quote, .exe is found, the path becomes C:\Tools\app.exe, and the
        /// rest, "\" -min", is trimmed to -min. A string that ends in .exe or has no .exe becomes
        /// the whole path with empty arguments, and null or empty input gives two empty strings.
        /// </summary>
        private void GetPathAndArguments(string path, out string newPath, out string arguments)
        {
            newPath = "";
            arguments = "";
            if (!string.IsNullOrEmpty(path))
            {
                var p = path.Trim('"');
                p = p.Trim(' ');
                var ind = p.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
                // The second test keeps a path that ends exactly in .exe whole, instead of
                // splitting it into the path and an empty remainder.
                if (ind > -1 && ind + 4 != p.Length)
                {
                    newPath = p.Substring(0, ind + 4);
                    arguments = p.Substring(ind + 4);
                    arguments = arguments.Trim('"');
                    arguments = arguments.Trim(' ');
                }
                else
                {
                    newPath = p;
                }
            }
        }

        public override bool Exists
        {
            get
            {
                // Special types are found by parsing their shared list value; normal types are
                // found by looking for a value name.
                if (IsSpecial())
                    return EntryExistsSpecial();

                return EntryExistsNormal();
            }
        }

        private bool EntryExistsNormal()
        {
            var root = AutostartHelper.RootKeyOfItem(AutorunType);
            // Looks under the active or disabled key that matches the current Status, so Exists
            // follows the entry as it moves.
            var path = AutostartHelper.RegistryPathOfItem(AutorunType, Status == Status.Activated);

            if (root != null)
            {
                var key = root.OpenSubKey(path);

                if (key != null)
                {
                    // Compares value names with Name using exact, case-sensitive string equality.
                    if (key.GetValueNames().Contains(Name))
                        return true;
                }
            }

            return false;
        }

        [JsonIgnore]
        public RegistryKey RegistryKey
        {
            // Each read opens a new read-only handle to the key for the current type and status,
            // or returns null when the root or path is unavailable.
            get
            {
                var root = AutostartHelper.RootKeyOfItem(AutorunType);
                var path = AutostartHelper.RegistryPathOfItem(AutorunType, Status == Status.Activated);

                if (root != null && !string.IsNullOrEmpty(path))
                    return root.OpenSubKey(path);
                else
                    return null;
            }
        }

        private bool EntryExistsSpecial()
        {
            var path = AutostartHelper.RegistryPathOfItem(AutorunType, (Status == Status.Activated));
            var key = AutostartHelper.RootKeyOfItem(AutorunType).OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

            if (key != null)
            {
                if (key.GetValue(AutostartHelper.RegistryValueOfItem(AutorunType)) is string val && !string.IsNullOrEmpty(val))
                {
                    // Splits the list value on spaces and parses each token separately, so an
                    // entry counts as present only when one token gives exactly this Path and
                    // Arguments.
                    var vals = val.Split(' ');
                    if (vals.Length > 0)
                    {
                        foreach (string v in vals)
                        {
                            GetPathAndArguments(v, out var newPath, out var arg);
                            if (Path == newPath && Arguments == arg)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        public override void Create()
        {
            if (Exists)
                return;
            RegistryKey root = AutostartHelper.RootKeyOfItem(AutorunType);
            var path = AutostartHelper.RegistryPathOfItem(AutorunType, true);

            if (root != null && !string.IsNullOrEmpty(path))
            {
                // Normal types store the bare path, or the quoted path followed by a space and the
                // arguments, for example "\"C:\Tools\app.exe\" -min". The constructor parses this
                // form back into the same parts.
                var data = Path;
                if (!string.IsNullOrEmpty(Arguments))
                    data = $"\"{Path}\" {Arguments}";
                // Special types keep the program as a token of their list value, as Delete reads it.
                if (IsSpecial())
                    InsertToRegistryArray(root, path, AutostartHelper.RegistryValueOfItem(AutorunType), Name);
                else
                    CreateRegistryEntry(root, path, Name, data);
            }
        }

        public override void Delete()
        {
            // Removes the entry from the key that matches the current Status.
            if (IsSpecial())
                DeleteSpecial(AutorunType, (Status == Status.Activated), Name);
            else
                DeleteNormal(AutorunType, (Status == Status.Activated), Name);
        }

        public override void ChangeStatus(Status newStatus)
        {
            // Registry locations have only an active and a disabled key, so Delayed is rejected
            // before anything is touched.
            if (newStatus == Status.Delayed)
                throw new ApplicationException("Delay not supported for RegistryEntry");

            if (Status == newStatus)
                return;

            if (IsSpecial())
                EnableDisableSpecial(AutorunType, Name, newStatus == Status.Activated);
            else
                EnableDisableNormal(AutorunType, Name, PathWithParameter, newStatus == Status.Activated);
            // Status changes only after the registry move, so an exception leaves the old Status
            // in place.
            Status = newStatus;
        }

        public override void ChangeStartUser(StartUser newStartUser)
        {
            // Identical: bail immediately
            if (newStartUser == this.StartUser)
                return;

            // When the current type already belongs to the requested user class, only StartUser is
            // corrected and nothing moves in the registry.
            bool sourceIsOneUser = AutostartHelper.OneUserAutorunType.Contains(this.AutorunType);

            // Requesting ActualUser while source is already OneUser => no change needed
            if (sourceIsOneUser && newStartUser == StartUser.ActualUser)
            {
                this.StartUser = StartUser.ActualUser;
                return;
            }

            // Requesting AllUsers while source is already All (non-OneUser) => no change needed
            if (!sourceIsOneUser && newStartUser == StartUser.AllUsers)
            {
                this.StartUser = StartUser.AllUsers;
                return;
            }

            // Looks up the counterpart type for the other user class. The indexer throws when the
            // current type has no mapping, before any registry change.
            var newAutorunType = AutostartHelper.RegistryUserChangeKey[this.AutorunType];

            if (IsSpecial())
                ChangeUserSpecial(this.AutorunType, newAutorunType, Path, (Status == Status.Activated));
            else
                ChangeUserNormal(this.AutorunType, newAutorunType, Name, PathWithParameter, (Status == Status.Activated));

            this.StartUser = newStartUser;
            // AutorunType changes only after the move, so Status and the new type together locate
            // the entry afterwards.
            this.AutorunType = newAutorunType;
        }

        public override IAutostartEntry Clone()
        {
            // Passes the combined command string, which the constructor splits again into Path and
            // Arguments.
            return new RegistryEntry(AutorunType, Status == Status.Activated, Name, PathWithParameter);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj) => base.Equals(obj) && Equals(obj as RegistryEntry);

        public bool Equals(RegistryEntry other)
        {
            if (other == null)
                return false;

            // As in the base comparison, matching hash codes are enough for two registry entries
            // to be equal.
            return GetHashCode() == other.GetHashCode();
        }

        /// <summary>
        /// Creates an Entry in registry
        /// </summary>
        public static RegistryEntry CreateEntry(StartUser user, string path, string parameter, string name)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Path is null or empty");

            if (string.IsNullOrEmpty(name))
                name = System.IO.Path.GetFileNameWithoutExtension(path);

            // The current user maps to UserRun and all users map to LocalRun, both written to
            // their active key path.
            AutorunType type = AutorunType.UserRun;

            if (user == StartUser.AllUsers)
                type = AutorunType.LocalRun;

            RegistryKey root = AutostartHelper.RootKeyOfItem(type);
            var folderpath = AutostartHelper.RegistryPathOfItem(type, true);

            if (root != null && !string.IsNullOrEmpty(folderpath))
            {
                // Once arguments are added, path holds the quoted command line. The returned entry
                // parses it back, so its Path is the bare executable.
                if (!string.IsNullOrEmpty(parameter))
                    path = "\"" + path + "\" " + parameter;

                CreateRegistryEntry(root, folderpath, name, path);
            }

            // The entry is returned even when the root key or path is unavailable and nothing was
            // written.
            return new RegistryEntry(type, true, name, path);
        }

        private static void CreateRegistryEntry(RegistryKey root, string keyPath, string valName, string valValue)
        {
            // CreateSubKey opens the key for writing and creates it when missing, and ?. skips the
            // write when no key is returned.
            var key = root.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            key?.SetValue(valName, valValue);
        }

        private void ChangeUserNormal(AutorunType oldType, AutorunType newType, string name, string path, bool enable)
        {
            var oldRoot = AutostartHelper.RootKeyOfItem(oldType);
            var newRoot = AutostartHelper.RootKeyOfItem(newType);
            var oldPath = AutostartHelper.RegistryPathOfItem(oldType, enable);
            var newPath = AutostartHelper.RegistryPathOfItem(newType, enable);
            // Writing first and deleting second means that a failure between the two steps leaves
            // the value in both places rather than in none.
            CreateRegistryEntry(newRoot, newPath, name, path);
            DeleteRegistryEntry(oldRoot, oldPath, name);
        }

        private void EnableDisableNormal(AutorunType type, string name, string path, bool enable)
        {
            var root = AutostartHelper.RootKeyOfItem(type);
            // The old location is the opposite state of the target: enabling copies from the
            // disabled key into the active key.
            var oldPath = AutostartHelper.RegistryPathOfItem(type, !enable);
            var newPath = AutostartHelper.RegistryPathOfItem(type, enable);
            CreateRegistryEntry(root, newPath, name, path);
            DeleteRegistryEntry(root, oldPath, name);
        }

        private void DeleteNormal(AutorunType type, bool autostart, string name)
        {
            var root = AutostartHelper.RootKeyOfItem(type);
            var path = AutostartHelper.RegistryPathOfItem(type, autostart);
            DeleteRegistryEntry(root, path, name);
        }

        private static void DeleteRegistryEntry(RegistryKey root, string keyPath, string valName)
        {
            var key = root.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // A missing key yields null and the call is skipped. Passing false makes a missing
            // value a no-op rather than an exception.
            key?.DeleteValue(valName, false);
        }

        /// <summary>
        /// Check type of registry entry
        /// </summary>
        public bool IsSpecial()
        {
            // The four special types store their programs as tokens of one shared value, not as
            // separate named values.
            return ((AutorunType.UserSpecialRun == AutorunType) ||
                   (AutorunType.UserSpecialLoad == AutorunType) ||
                   (AutorunType.LocalSpecialRun == AutorunType) ||
                   (AutorunType.LocalSpecialLoad == AutorunType));
        }

        private void DeleteSpecial(AutorunType type, bool autostart, string name)
        {
            var root = AutostartHelper.RootKeyOfItem(type);
            var path = AutostartHelper.RegistryPathOfItem(type, autostart);
            var value = AutostartHelper.RegistryValueOfItem(type);
            DeleteFromRegistryArray(root, path, value, name);
        }

        private void ChangeUserSpecial(AutorunType oldType, AutorunType newType, string path, bool enable)
        {
            var oldRoot = AutostartHelper.RootKeyOfItem(oldType);
            var newRoot = AutostartHelper.RootKeyOfItem(newType);
            var oldPath = AutostartHelper.RegistryPathOfItem(oldType, enable);
            var newPath = AutostartHelper.RegistryPathOfItem(newType, enable);
            var oldvalue = AutostartHelper.RegistryValueOfItem(oldType);
            var newvalue = AutostartHelper.RegistryValueOfItem(newType);
            // Like the normal variant, the token is added to the new type's list before it is
            // removed from the old one.
            InsertToRegistryArray(newRoot, newPath, newvalue, path);
            DeleteFromRegistryArray(oldRoot, oldPath, oldvalue, path);
        }

        private void EnableDisableSpecial(AutorunType type, string name, bool enable)
        {
            var root = AutostartHelper.RootKeyOfItem(type);
            var oldPath = AutostartHelper.RegistryPathOfItem(type, !enable);
            var newPath = AutostartHelper.RegistryPathOfItem(type, enable);
            var value = AutostartHelper.RegistryValueOfItem(type);

            InsertToRegistryArray(root, newPath, value, name);
            DeleteFromRegistryArray(root, oldPath, value, name);
        }

        private static void InsertToRegistryArray(RegistryKey root, string keyName, string keyValue, string value)
        {
            var key = root.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (key != null)
            {
                // A missing value reads as an empty string, which splits into one empty token.
                // Inserting c into a missing value therefore writes " c", while inserting c into
                // "a b" writes "a b c".
                var vals = (string)key.GetValue(keyValue, string.Empty);
                List<string> list = new List<string>(vals.Split(' '));

                // A token that is already in the list is not added again, and the value is not
                // rewritten.
                if (!list.Contains(value))
                {
                    list.Add(value);
                    value = string.Join(" ", list.ToArray());
                    key.SetValue(keyValue, value);
                }
            }
        }

        private static void DeleteFromRegistryArray(RegistryKey root, string keyName, string keyValue, string value)
        {
            var key = root.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // The key is created when missing. The same space split is used as for insertion.
            List<string> list = new List<string>(((string)key.GetValue(keyValue, string.Empty)).Split(' '));

            if (list.Contains(value))
            {
                // List.Remove drops only the first matching token: removing b from "a b c" gives
                // "a c", and from "b a b" gives "a b".
                list.Remove(value);
                value = string.Join(" ", list.ToArray());
                key.SetValue(keyValue, value);
            }
        }
    }
}
