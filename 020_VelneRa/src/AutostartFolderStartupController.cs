/*
 * Lists the autostart entries kept as files in the shell startup folders, both the all-users
 * folder and the current user's folder. The public GetAutostartEntries asks AutostartHelper for
 * the folder of each type, first for the active state and then, if requested, for the deactivated
 * state. It passes each existing folder to the private overload, which runs FromFile on every file
 * and merges the items and errors into one Result. FromFile turns a single file into an
 * AutostartFolderEntry. Shortcuts are resolved to their target and arguments; any other file
 * points at itself. FromFile records its exceptions in the result instead of throwing them.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;
using VelneRa.Models;

#endregion


namespace VelneRa
{
    public class AutostartFolderStartupController : IStartupController
    {
        /// <summary>
        /// The two folder types read for each state, in this order, so all-users entries come
        /// before the current user's in the combined result.
        /// </summary>
        private static readonly AutorunType[] ShellAutoRunTypes = {
            AutorunType.AllUsersAutorun,
             AutorunType.UserAutorun };

        public Result<IAutostartEntry> GetAutostartEntries(bool includeDeactivated = false)
        {
            Result<IAutostartEntry> result = new Result<IAutostartEntry>();
            // The active folder (true) is always read. The deactivated folder (false) is added
            // only on request, so active entries are listed first.
            List<bool> bools = new List<bool> { true };
            if (includeDeactivated)
            {
                bools.Add(false);
            }


            foreach (bool autoStart in bools)
            {
                foreach (AutorunType autorunType in ShellAutoRunTypes)
                {
                    string autostartPath = AutostartHelper.FolderPathOfItem(autorunType, autoStart);
                    // A type with no folder path, or whose folder does not exist, is skipped
                    // without adding an error.
                    if (!string.IsNullOrEmpty(autostartPath) && Directory.Exists(autostartPath))
                    {
                        Result<IAutostartEntry> list = GetAutostartEntries(autostartPath, autorunType, autoStart);
                        if (list.HasItems)
                        {
                            result.Items.AddRange(list.Items);
                        }

                        if (list.HasErrors)
                        {
                            result.Errors.AddRange(list.Errors);
                        }
                    }
                }
            }

            return result;



          
        }

        /// <summary>
        /// Reads only the files directly in the folder; subfolders are not scanned. A file that
        /// FromFile ignores adds neither an item nor an error.
        /// </summary>
        private Result<IAutostartEntry> GetAutostartEntries(string path, AutorunType autorunType, bool autostart)
        {
            Result<IAutostartEntry> parsedResult = new Result<IAutostartEntry>();
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                OneResult<IAutostartEntry> result = FromFile(file, autorunType, autostart);
                if (result.HasItem)
                {
                    parsedResult.Items.Add(result.Item);
                }


                if (result.HasErrors)
                {
                    foreach (Exception ex in result.Errors)
                    {
                        parsedResult.Errors.Add(ex);
                    }
                }
            }

            return parsedResult;
        }


        /// <summary>
        /// Returns an empty result, with no item and no errors, for desktop.ini or a path with no
        /// file name. Otherwise it returns an entry, possibly together with errors.
        /// </summary>
        public static OneResult<IAutostartEntry> FromFile(string file, AutorunType autorunType, bool autostart)
        {

            OneResult<IAutostartEntry> parsedResult = new OneResult<IAutostartEntry>();

            try
            {
                string filename = Path.GetFileName(file);
                if (string.IsNullOrEmpty(filename))
                {
                    return parsedResult;
                }

                // desktop.ini holds folder display settings rather than a startup program. ToUpper
                // makes the comparison ignore case.
                if (filename.ToUpper() == "DESKTOP.INI")
                {
                    return parsedResult;
                }

                string name = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrEmpty(name))
                {
                    name = "";
                }
                else
                {
                    // For example, "tool.exe.lnk" gives "tool.exe" from
                    // GetFileNameWithoutExtension, and this step trims that to "tool".
                    if (name.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        name = name.Substring(0, name.Length - 4); //ignore ending .exe in filename
                    }
                }

                string extension = Path.GetExtension(file);
                AutostartFolderEntry item;
                if (!string.IsNullOrEmpty(extension) && extension.Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                {
                    // resolve shortcut
                    try
                    {
                        Shortcut shortcut = new Shortcut();
                        shortcut.Load(file);
                        // For a resolved shortcut, the entry's Path is the shortcut's target and
                        // its arguments come from the shortcut. The .lnk path is passed
                        // separately.
                        item = new AutostartFolderEntry(autorunType, autostart, name, shortcut.Path, shortcut.Arguments,
                            file, false);
                    }
                    catch (Exception ex)
                    {
                        // A shortcut that can't be loaded still yields an entry, pointing at the
                        // .lnk file itself. The error is kept as well, so the result carries both.
                        parsedResult.Errors.Add(ex);

                        item = new AutostartFolderEntry(autorunType, autostart, name, file,
                            "", file, true);
                    }
                }
                else
                {
                    // Any file that is not a shortcut is its own target and has no arguments.
                    item = new AutostartFolderEntry(autorunType, autostart, name, file,
                        "", file, true);
                }

                parsedResult.Item = item;
            }
            catch (Exception ex)
            {
                // If something fails outside the shortcut handling, Item stays unset and only the
                // error is returned.
                parsedResult.Errors.Add(ex);
            }

            return parsedResult;
        }
    }
}
