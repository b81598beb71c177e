/*
 * Represents a program started from a Windows autostart folder, stored as a shortcut file at
 * PathToShortcut that points at Path. Enabling and disabling move that file between the active
 * folder and a hidden disabled folder, both taken from AutostartHelper.FolderPathOfItem for the
 * entry's AutorunType. Changing the start user moves it between the per-user and all-users folders
 * in the same way. The file is moved first and the properties are updated afterwards, so Exists
 * and later moves always look at PathToShortcut. CreateEntry writes a new shortcut, and
 * SolveExeProblem turns an executable placed directly in the folder into a shortcut.
 */
using System;
using System.IO;
using VelneRa.Base;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;

namespace VelneRa.Models
{
    public class AutostartFolderEntry : AutostartEntryBase, IEquatable<AutostartEntryBase>
    {
        public AutostartFolderEntry()
        {
            Location = Location.Autostart;
        }

        /// <summary>
        /// Only AllUsersAutorun and UserAutorun are accepted, and they map to AllUsers and
        /// ActualUser; any other type throws ArgumentException. The autostart flag becomes
        /// Activated or Deactivated.
        /// </summary>
        public AutostartFolderEntry(AutorunType type, bool autostart, string name, string path, string arguments, string pathToShortcut, bool isNotALink = false)
        {
            IsNotAlink = isNotALink;
            PathToShortcut = pathToShortcut;
            AutorunType = type;
            Name = name;
            Path = path;
            Arguments = arguments;

            if (type == AutorunType.AllUsersAutorun)
                StartUser = StartUser.AllUsers;
            else if (type == AutorunType.UserAutorun)
                StartUser = StartUser.ActualUser;
            else
                throw new ArgumentException($"Type {type} is invalid for AutostartFolderEntry");

            if (autostart)
                Status = Status.Activated;
            else
                Status = Status.Deactivated;

            Location = Location.Autostart;
        }

        public string PathToShortcut { get; set; }

        /// <summary>
        /// Only the constructor sets this flag, and SolveExeProblem clears it once the executable
        /// has been replaced by a real shortcut.
        /// </summary>
        public bool IsNotAlink { get; private set; }

        public override bool Exists
        {
            get
            {
                // Tests only the shortcut file on disk; it does not check whether the target at
                // Path exists.
                if (!string.IsNullOrEmpty(PathToShortcut) && File.Exists(PathToShortcut))
                    return true;
                return false;
            }
        }

        public override void Create()
        {
            if (Exists)
                return;
            // Builds the shortcut to Path. The arguments are set only when present, and the
            // working directory is the target's own folder.
            var shortcut = new Shortcut(Path);

            if (!string.IsNullOrEmpty(Arguments))
                shortcut.Arguments = Arguments;

            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(Path);
            shortcut.Save(PathToShortcut);
            // Raises a change notification for Exists, because the file now exists but no property
            // setter ran.
            OnPropertyChanged(nameof(Exists));
        }

        public override void Delete()
        {
            // Does nothing when no shortcut path is known or the file is already gone.
            if (string.IsNullOrEmpty(PathToShortcut) || !File.Exists(PathToShortcut))
                return;
            File.Delete(PathToShortcut);
            OnPropertyChanged(nameof(Exists));
        }

        public override void ChangeStatus(Status newStatus)
        {
            if (Status == newStatus)
                return;
            string newpath;
            switch (newStatus)
            {
                case Status.Activated:
                    // The bool picks the active folder (true) or the disabled folder (false) for
                    // the current AutorunType.
                    newpath = AutostartHelper.FolderPathOfItem(AutorunType, true);
                    break;

                case Status.Deactivated:
                    newpath = AutostartHelper.FolderPathOfItem(AutorunType, false);
                    break;

                default:
                    throw new InvalidOperationException(newStatus + " is not supported by AutostartFolderEntry!");
            }
            var filename = System.IO.Path.GetFileName(PathToShortcut);

            // When either the folder or the file name is missing, the entry is left unchanged and
            // Status stays as it was.
            if (string.IsNullOrEmpty(newpath) || string.IsNullOrEmpty(filename))
                return;

            // The disabled folder is created on demand and marked hidden.
            if (newStatus == Status.Deactivated)
                CreateAutorunsDisabledFolder(newpath);

            newpath = System.IO.Path.Combine(newpath,filename);
            // Any file with the same name in the target folder is deleted first so that File.Move
            // can succeed. When the shortcut does not exist, only the stored path changes.
            if (File.Exists(PathToShortcut))
            {
                if (File.Exists(newpath))
                    File.Delete(newpath);
                File.Move(PathToShortcut, newpath);
            }

            PathToShortcut = newpath;

            Status = newStatus;
        }

        public override void ChangeStartUser(StartUser newStartUser)
        {
            if (StartUser == newStartUser)
                return;

            string folderpath;
            AutorunType newType;

            // The target type follows the requested user, and the current Status chooses between
            // that type's active and disabled folder.
            if (newStartUser == StartUser.AllUsers)
            {
                // AutorunType is assigned only after the move, so an early return or a failed move
                // leaves type, StartUser and file location as they were.
                newType = AutorunType.AllUsersAutorun;
                folderpath = AutostartHelper.FolderPathOfItem(newType, (Status == Status.Activated));
            }
            else
            {
                newType = AutorunType.UserAutorun;
                folderpath = AutostartHelper.FolderPathOfItem(newType, (Status == Status.Activated));
            }

            var filename = System.IO.Path.GetFileName(PathToShortcut);

            if (string.IsNullOrEmpty(folderpath) || string.IsNullOrEmpty(filename))
                return;

            if (Status == Status.Deactivated)
                CreateAutorunsDisabledFolder(folderpath);

            folderpath = System.IO.Path.Combine(folderpath,filename);
            // File.Move throws when the shortcut is missing, and in that case PathToShortcut,
            // AutorunType and StartUser keep their old values.
            File.Move(PathToShortcut, folderpath);
            PathToShortcut = folderpath;
            AutorunType = newType;

            StartUser = newStartUser;
        }

        public override IAutostartEntry Clone()
        {
            // Rebuilds the entry through the public constructor, so the copy's StartUser and
            // Status are derived again from AutorunType and the activated flag.
            return new AutostartFolderEntry(AutorunType, Status == Status.Activated, Name, Path, Arguments, PathToShortcut, IsNotAlink);
        }

        public override int GetHashCode()
        {
            // Extends the base hash with the shortcut path. With a base hash of 5 and a path hash
            // of 7, the result is 5*23+7 = 122; an empty path leaves 5.
            var hash = base.GetHashCode();
            if (!string.IsNullOrEmpty(PathToShortcut))
                hash = hash * 23 + PathToShortcut.GetHashCode();

            return hash;
        }

        public override bool Equals(object obj) => base.Equals(obj) && Equals(obj as AutostartFolderEntry);

        public bool Equals(AutostartFolderEntry other)
        {
            if (other == null)
                return false;

            // Two folder entries count as equal when their hash codes match, so entries that
            // differ only in fields outside the hash compare equal.
            return GetHashCode() == other.GetHashCode();
        }

        /// <summary>
        /// Writes the shortcut into the active folder for the user's type and returns an Activated
        /// entry. For path C:\Tools\app.exe with an empty name, the name becomes app and the
        /// shortcut becomes &lt;folder&gt;\app.lnk.
        /// </summary>
        public static AutostartFolderEntry CreateEntry(StartUser user, string path, string parameter, string name)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Path is null or empty");

            if (string.IsNullOrEmpty(name))
                name = System.IO.Path.GetFileNameWithoutExtension(path);

            AutorunType type = AutorunType.UserAutorun;

            if (user == StartUser.AllUsers)
                type = AutorunType.AllUsersAutorun;

            var folderpath = AutostartHelper.FolderPathOfItem(type, true);

            // A missing folder path throws before any file is written.
            if (string.IsNullOrEmpty(folderpath))
                throw new ApplicationException("Shortcutpath could not be created!");

            folderpath = System.IO.Path.Combine(folderpath, name + ".lnk");

            var shortcut = new Shortcut(path);

            if (!string.IsNullOrEmpty(parameter))
                shortcut.Arguments = parameter;

            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(path);

            shortcut.Save(folderpath);

            return new AutostartFolderEntry(type, true, name, path, parameter, folderpath);
        }

        /// <summary>
        /// Acts only when Path and PathToShortcut are the same string, meaning the executable
        /// itself sits in the autostart folder. It moves that file into destinationFolder\Name and
        /// saves a shortcut to it beside the old location, for example &lt;startup&gt;\tool.exe
        /// going to D:\Apps\tool\tool.exe with &lt;startup&gt;\tool.lnk.
        /// </summary>
        public void SolveExeProblem(string destinationFolder)
        {
            if (Path.Equals(PathToShortcut))
            {
                var destinationpath = System.IO.Path.Combine(destinationFolder ?? "", Name);

                if (!string.IsNullOrEmpty(destinationpath))
                {
                    if (!Directory.Exists(destinationpath))
                        Directory.CreateDirectory(destinationpath);

                    // If the Name subfolder could not be created, the file goes straight into
                    // destinationFolder instead.
                    if (!Directory.Exists(destinationpath))
                        destinationpath = destinationFolder;

                    var file = System.IO.Path.GetFileName(Path);

                    if (File.Exists(Path) && !string.IsNullOrEmpty(file))
                    {
                        destinationpath = System.IO.Path.Combine(destinationpath ?? "", file);
                        File.Move(Path, destinationpath);
                        var shortcut = new Shortcut(destinationpath);
                        shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(destinationpath);

                        // The link takes the executable's base name and goes into the folder that
                        // held it; if that folder is unknown, it is saved under the bare name.
                        var linkname = System.IO.Path.GetFileNameWithoutExtension(Path) + ".lnk";
                        var dir = System.IO.Path.GetDirectoryName(PathToShortcut);
                        if (dir != null)
                            linkname = System.IO.Path.Combine(dir, linkname);

                        shortcut.Save(linkname);
                        PathToShortcut = linkname;
                        Path = destinationpath;
                        IsNotAlink = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once when the folder exists, so an existing folder keeps its attributes; only
        /// a newly created folder is made hidden.
        /// </summary>
        private static void CreateAutorunsDisabledFolder(string fullPath)
        {
            if (Directory.Exists(fullPath))
                return;
            Directory.CreateDirectory(fullPath).Attributes |= FileAttributes.Hidden;
        }
    }
}
