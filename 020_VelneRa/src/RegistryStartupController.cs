/*
 * Lists the autostart entries stored in the registry. For each requested state (active, and
 * deactivated on request), it opens the key AutostartHelper maps to every type in the main list
 * and makes one RegistryEntry per named value. When special types are included, it then reads one
 * value per special key and splits it on spaces, making one entry per program. Failures are
 * recorded in Errors, per value or per key, and the scan continues. FromFile runs a full scan and
 * returns the entry whose path matches.
 */
#region

using System;
using Microsoft.Win32;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;
using VelneRa.Models;

#endregion


namespace VelneRa
{
    public class RegistryStartupController : IStartupController
    {
        /// <summary>
        /// Keys whose every named value is one autostart entry. The order here sets the order of
        /// the items in the result.
        /// </summary>
        private static readonly AutorunType[] RegistryAutoRunTypes =
        {
            AutorunType.LocalRun, /* LM\...\Run */

            AutorunType.LocalRunOnce, /* LM\...\RunOnce */

            AutorunType.LocalRunOnceEx, /* LM\...\RunOnceEx */

            AutorunType.LocalServices,

            AutorunType.LocalServicesOnce,

            AutorunType.UserRun, /* HKCU \..\Run */

            AutorunType.UserRunOnce, /* HKCU */
            AutorunType.LocalRunWow6432,

            AutorunType.LocalRunOnceWow6432,
            AutorunType.LocalPolicies,


            AutorunType.UserPolicies
        };


        /// <summary>
        /// Keys where a single value, chosen by RegistryValueOfItem, lists several programs
        /// separated by spaces.
        /// </summary>
        private static readonly AutorunType[] RegistryAutoRunSpecialList =
        {
            AutorunType.LocalSpecialLoad, /* LM\Load,run */
            AutorunType.LocalSpecialRun, /* LM\Load,run */


            AutorunType.UserSpecialLoad,
            AutorunType.UserSpecialRun,
        };

        public Result<IAutostartEntry> GetAutostartEntries(bool includeDeactivated = false)
        {
            // The interface call always includes the special keys.
            return GetAutostartEntries(true, includeDeactivated);
        }

        public static Result<IAutostartEntry> GetAutostartEntries(bool includeSpecial, bool includeDeactivated)
        {

            Result<IAutostartEntry> parsedResult = new Result<IAutostartEntry>();

            // Reads the active location of every type, and the deactivated one when requested.
            foreach (bool autoStart in includeDeactivated ? new[] { true, false } : new[] { true })
            {
                foreach (AutorunType autorunType in RegistryAutoRunTypes)
                {
                    try
                    {
                        string path = AutostartHelper.RegistryPathOfItem(autorunType, autoStart);

                        // Opened read-only. OpenSubKey returns null for a missing key, which is
                        // then skipped without an error.
                        RegistryKey rkey = AutostartHelper.RootKeyOfItem(autorunType).OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

                        if (rkey == null)
                        {
                            continue;
                        }

                        string[] valueNames = rkey.GetValueNames();
                        foreach (string valueName in valueNames)
                        {
                            try
                            {
                                string val = null;
                                object o = rkey.GetValue(valueName);
                                // Values that are not strings, such as numbers, are turned into
                                // text with ToString.
                                if (o is string)
                                {
                                    val = o as string;
                                }
                                else { val = o.ToString(); }


                                // The default, unnamed value of a key has an empty name and does
                                // not become an entry.
                                if (string.IsNullOrEmpty(valueName))
                                {
                                    continue;
                                }

                                // The value's name becomes the entry's name, and its data becomes
                                // the command.
                                RegistryEntry item = new RegistryEntry(autorunType, autoStart, valueName, val);
                                parsedResult.Items.Add(item);
                            }
                            catch (Exception ex)
                            {
                                parsedResult.Errors.Add(ex);


                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        parsedResult.Errors.Add(ex);
                    }
                }

                if (includeSpecial)
                {
                    foreach (AutorunType autorunType in RegistryAutoRunSpecialList)
                    {
                        try
                        {
                            string path = AutostartHelper.RegistryPathOfItem(autorunType, autoStart);


                            RegistryKey rkey = AutostartHelper.RootKeyOfItem(autorunType).OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

                            if (rkey == null)
                            {
                                continue;
                            }

                            // Reading with "as string" means a missing or non-string value gives
                            // null, and the key is skipped.
                            string loadValue = rkey.GetValue(AutostartHelper.RegistryValueOfItem(autorunType)) as string;
                            if (string.IsNullOrEmpty(loadValue))
                            {
                                continue;
                            }


                            // For example, "a.exe b.exe" gives two entries.
                            string[] files = loadValue.Split(' ');
                            if (files.Length == 0)
                            {
                                continue;
                            }

                            foreach (string file in files)
                            {
                                // The split-off text is used both as the name and as the path.
                                RegistryEntry item = new RegistryEntry(autorunType, autoStart, file, file);
                                parsedResult.Items.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            parsedResult.Errors.Add(ex);
                        }
                    }
                }
            }

            return parsedResult;
        }

        /// <summary>
        /// Returns null, not an empty OneResult, when no entry's Path equals the given path
        /// exactly. If several entries match, the last one wins, and the errors of the whole scan
        /// are attached.
        /// </summary>
        public static OneResult<IAutostartEntry> FromFile(string path)
        {
            Result<IAutostartEntry> all = GetAutostartEntries(true, true);
            OneResult<IAutostartEntry> result = null;

            if (all.HasItems)
            {
                foreach (IAutostartEntry entry in all.Items)
                {
                    if (entry.Path.Equals(path))
                    {
                        result = new OneResult<IAutostartEntry> { Item = entry, Errors = all.Errors };

                    }

                }
            }

            return result;
        }
    }
}
