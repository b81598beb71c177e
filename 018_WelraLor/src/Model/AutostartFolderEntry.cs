/*
 * Represents one shortcut file in a Windows startup folder, either the current user's folder or
 * the common one for all users. The constructor fixes the folder, the file name and the launch
 * arguments. It fails early if the folder is missing, or if the common folder is requested while
 * ApplicationContextHelper.IsAdministrator() reports false. CreateEntry and DeleteEntry both ask
 * IsLinkExisting first, so repeated calls do nothing instead of failing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using WelraLor.Interface;
using AlbeLix.Helper;
using AlbeLix.Models;

namespace WelraLor.Model
{
    public class AutostartFolderEntry : IAutostartEntry
    {
        private readonly string _autoRunFolder;
        private readonly string _fileName;
        private readonly string _path;
        private readonly string _arguments;
        private readonly string _workingDirectory;

        public AutostartFolderEntry(
                AppInformation appInformation,
                string name,
                string path,
                string arguments = null,
                string workingDirectory = null,
                bool allUsers = false)
        {
            if (appInformation == null) throw new ArgumentNullException(nameof(appInformation));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            // Per-user shortcuts need no elevation; only allUsers together with a false
            // IsAdministrator() result throws.
            if (!ApplicationContextHelper.IsAdministrator() & allUsers)
                throw new SecurityException("To add an AutostartFolderEntry for all users the program needs admin rights");

            // The flag is always appended, so _arguments is never empty. For example, null gives
            // "-autorun" and "/quiet" gives "/quiet -autorun".
            if (string.IsNullOrEmpty(arguments))
                arguments = "-autorun";
            else
                arguments += " -autorun";

            // add the AppId to the entry name so that it can be distinguished from the entries of de app installations
            _fileName = name + "_" + appInformation.AppId + ".lnk";
            _path = path;
            _arguments = arguments;
            _workingDirectory = workingDirectory;

            // The all-users folder is read first and then overwritten with the per-user Startup
            // folder when allUsers is false.
            _autoRunFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
            if (!allUsers) _autoRunFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            if (string.IsNullOrEmpty(_autoRunFolder) || !Directory.Exists(_autoRunFolder))
            {
                var sf = allUsers ? "CommonStartup" : "Startup";
                throw new DirectoryNotFoundException("The Environment special folder for " + sf + " could not be found!");
            }
        }

        public bool IsAutostartEnabled => IsLinkExisting();

        public void CreateEntry()
        {
            if (IsLinkExisting()) return;

            var shortcut = new Shortcut(_path);
            if (!string.IsNullOrEmpty(_arguments)) shortcut.Arguments = _arguments;
            if (!string.IsNullOrEmpty(_workingDirectory)) shortcut.WorkingDirectory = _workingDirectory;

            shortcut.Save(Path.Combine(_autoRunFolder, _fileName));
        }

        public void DeleteEntry()
        {
            if (!IsLinkExisting()) return;

            var entryFileName = Directory.GetFiles(_autoRunFolder).First(p => p.Equals(Path.Combine(_autoRunFolder, _fileName)));

            File.Delete(entryFileName);
        }

        private bool IsLinkExisting()
        {
            // Matches by exact, case-sensitive comparison of full paths as returned by
            // Directory.GetFiles, so a shortcut whose name differs only in letter case is not
            // counted.
            var count = Directory.GetFiles(_autoRunFolder).Count(p => p.Equals(Path.Combine(_autoRunFolder, _fileName)));
            if (count > 0) return true;
            return false;
        }
    }
}
