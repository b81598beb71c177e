/*
 * Holds application options on top of BaseSettings, with defaults supplied by property
 * initializers so a new instance starts with them; Load hands the file path to the generic base
 * loader to produce a typed AppSettings instance.
 */
using AlbeLix.Models;

namespace SyncManager.Model
{
    public class AppSettings : BaseSettings
    {
        public bool StartWithWindows { get; set; }
        public bool MinToTrayOnStartup { get; set; }
        public bool PermanentSyncMinTrayNotification { get; set; } = true;
        public bool ShowNotificationWhenMinimized { get; set; } = true;
        public bool CloseToTrayOnClose { get; set; }
        public bool IgnoreHiddenFiles { get; set; }
        public bool IgnoreSystemFiles { get; set; } = true;
        public bool DeleteToRecycleBin { get; set; } = true;
        /// <summary>
        /// Defaults to 120 seconds; this class applies no range check, so zero or negative values
        /// are accepted as set.
        /// </summary>
        public int PollingDurationInSeconds { get; set; } = 120;
        public bool StopJobOnError { get; set; } = true;


        public AppSettings(string path) : base(path)
        {
        }

        public AppSettings()
        {

        }

        /// <summary>
        /// Typed shortcut so callers need not name the generic argument when loading from a file.
        /// </summary>
        public static AppSettings Load(string filePath)
        {
            return BaseSettings.Load<AppSettings>(filePath);
        }
    }
}
