// Stand-in for the maker's cloud library AbCloud (not available): finds the local folders of
// OneDrive (environment and registry), Dropbox (its info.json) and Google Drive (the Backup and
// Sync folder or a drive of Drive for desktop). Only the members SyncManager calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbCloud.Models.Enums;
using CytaLin.Commons.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using SyncManager.Global.Model;

namespace AbCloud.Models.Enums
{
    public enum CloudProvider
    {
        Onedrive,
        GoogleDrive,
        Dropbox
    }

    public enum CloudType
    {
        Personal,
        Business
    }
}

namespace AbCloud
{
    public class AbCloudManager
    {
        private readonly ICytaLin _log;

        public AbCloudManager(ICytaLin log)
        {
            _log = log;
        }

        public bool IsInstalled(CloudProvider provider)
        {
            return GetPaths(provider) != null;
        }

        /// <summary>
        /// The existing folders of the provider per account type, or null when it has none here.
        /// </summary>
        public Dictionary<CloudType, List<string>> GetPaths(CloudProvider provider)
        {
            var paths = new Dictionary<CloudType, List<string>>
            {
                { CloudType.Personal, new List<string>() },
                { CloudType.Business, new List<string>() }
            };
            try
            {
                switch (provider)
                {
                    case CloudProvider.Onedrive:
                        paths[CloudType.Personal].Add(Environment.GetEnvironmentVariable("OneDriveConsumer"));
                        paths[CloudType.Personal].Add(ReadRegistry(@"Software\Microsoft\OneDrive\Accounts\Personal", "UserFolder"));
                        paths[CloudType.Business].Add(Environment.GetEnvironmentVariable("OneDriveCommercial"));
                        paths[CloudType.Business].Add(ReadRegistry(@"Software\Microsoft\OneDrive\Accounts\Business1", "UserFolder"));
                        if (paths.Values.All(p => p.All(string.IsNullOrWhiteSpace)))
                            paths[CloudType.Personal].Add(Environment.GetEnvironmentVariable("OneDrive"));
                        break;
                    case CloudProvider.Dropbox:
                        foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData })
                        {
                            var infoFile = Path.Combine(Environment.GetFolderPath(folder), "Dropbox", "info.json");
                            if (!File.Exists(infoFile)) continue;
                            var info = JsonConvert.DeserializeObject<DropBoxInfo>(File.ReadAllText(infoFile));
                            paths[CloudType.Personal].Add(info?.Personal?.path);
                            paths[CloudType.Business].Add(info?.Business?.path);
                        }
                        break;
                    case CloudProvider.GoogleDrive:
                        paths[CloudType.Personal].Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Google Drive"));
                        foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.VolumeLabel == "Google Drive"))
                            paths[CloudType.Personal].Add(Path.Combine(drive.RootDirectory.FullName, "My Drive"));
                        break;
                }
            }
            catch (Exception ex)
            {
                _log?.Warn($"Cannot read the folders of {provider}.", ex);
            }

            foreach (var type in paths.Keys.ToList())
            {
                paths[type] = paths[type].Where(p => !string.IsNullOrWhiteSpace(p) && Directory.Exists(p))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (paths[type].Count == 0) paths.Remove(type);
            }
            return paths.Count > 0 ? paths : null;
        }

        private static string ReadRegistry(string key, string name)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(key))
                return registryKey?.GetValue(name) as string;
        }
    }
}
