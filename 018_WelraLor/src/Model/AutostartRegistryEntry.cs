/*
 * Manages one value under the Windows Run key: in HKEY_CURRENT_USER for a single user, or in
 * HKEY_LOCAL_MACHINE for all users. The constructor builds the value name from the given name plus
 * the AppId and fixes the arguments. Each member opens the key, acts on it, and closes it in a
 * finally block, so the handle is released even when a registry call throws. Nothing is cached, so
 * IsAutostartEnabled reflects the registry at each read.
 */
using System;
using System.Security;
using Microsoft.Win32;
using AlbeLix.Helper;
using WelraLor.Interface;
using AlbeLix.Models;

namespace WelraLor.Model
{
    public class AutostartRegistryEntry : IAutostartEntry
    {
        private readonly RegistryKey _registryRoot;
        private readonly string _registryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private readonly string _name;
        private readonly string _path;
        private readonly string _arguments;

        public AutostartRegistryEntry(
                AppInformation appInformation,
                string name,
                string path,
                string arguments = null,
                bool allUsers = false)
        {
            if (appInformation == null) throw new ArgumentNullException(nameof(appInformation));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            if (!ApplicationContextHelper.IsAdministrator() & allUsers)
                throw new SecurityException("To add an AutostartRegistryEntry for all users the program needs admin rights");

            // ensures that the autorun flag is set
            if (string.IsNullOrEmpty(arguments))
                arguments = "-autorun";
            else
                arguments += " -autorun";

            // LocalMachine is chosen only for allUsers, and the admin check above guards that
            // case.
            if (allUsers)
            {
                _registryRoot = Registry.LocalMachine;
            }
            else
            {
                _registryRoot = Registry.CurrentUser;
            }
            
            // add the AppId to the entry name so that it can be distinguished from the entries of de app installations
            _name = name + "_" + appInformation.AppId;
            _path = path;
            _arguments = arguments;
        }

        public bool IsAutostartEnabled
        {
            get
            {
                var rk = _registryRoot.OpenSubKey(_registryPath, false);
                // A missing Run key holds no entry.
                if (rk == null) return false;

                try
                {
                    var entry = rk.GetValue(_name);
                    return entry != null;
                }
                finally
                {
                    rk.Close();
                }
            }
        }

        public void CreateEntry()
        {
            // CreateSubKey opens the Run key for writing and creates it if it is absent, so a
            // missing key does not stop the first entry from being written.
            var rk = _registryRoot.CreateSubKey(_registryPath);
            if (rk == null) throw new NullReferenceException(string.Format("RegistryKey {0}\\{1} is null", _registryRoot, _registryPath));

            try
            {
                // An existing value is left unchanged, so a new path or new arguments reach the
                // registry only after DeleteEntry has removed the old value.
                if (rk.GetValue(_name) == null)
                {
                    var exe = _path;

                    // The arguments are wrapped in one pair of quotes. For example, path
                    // C:\App\a.exe with arguments "-x -autorun" is stored as C:\App\a.exe "-x
                    // -autorun". Because the constructor always adds -autorun, this branch is
                    // always taken.
                    if (!string.IsNullOrWhiteSpace(_arguments)) exe = _path + " \"" + _arguments + "\"";
                    rk.SetValue(_name, exe);
                }
            }
            finally
            {
                rk.Close();
            }
        }

        public void DeleteEntry()
        {
            var rk = _registryRoot.OpenSubKey(_registryPath, true);
            // A missing Run key leaves nothing to delete.
            if (rk == null) return;

            try
            {
                if (rk.GetValue(_name) != null)
                {
                    rk.DeleteValue(_name);
                }
            }
            finally
            {
                rk.Close();
            }
        }
    }
}
