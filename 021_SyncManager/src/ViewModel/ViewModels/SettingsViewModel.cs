/*
 * Binds the application settings to the view. Each getter reads the shared App.Settings object,
 * and each setter goes through Save, which writes the value, stores the whole settings object and
 * raises the property change. The four job flags are saved first and then handed to
 * SettingsHelper, which carries them over to the stored sync jobs. StartWithWindows changes the
 * autostart registry entry before it saves anything.
 */
using System;
using System.Reflection;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using MinoDor;
using SyncManager.Database;
using SyncManager.Helper;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Model;
using SyncManager.ViewModel.Base;
using WelraLor;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// The settings view: every property reads and writes App.Settings and saves the file. The job
    /// flags are also applied to every stored sync job, and StartWithWindows adds or removes the
    /// autostart entry of the program.
    /// </summary>
    public class SettingsViewModel : SyncManagerBaseViewModel, ISettingsViewModel
    {
        /// <summary>
        /// Built in the constructor from the same log, database service and message hub, and used
        /// only by the setters of the four job flags.
        /// </summary>
        private readonly SettingsHelper _settingsHelper;

        /// <summary>
        /// Read through App.Settings on each access, so the view model holds no copy of the values.
        /// </summary>
        private static AppSettings Settings => App.Settings;

        public SettingsViewModel(ICytaLin log, IMessageHub messageHub, IDbService dbService) : base(log, messageHub)
        {
            _settingsHelper = new SettingsHelper(log, dbService, messageHub);
        }

        public bool ShowNotificationWhenMinimized
        {
            get => Settings.ShowNotificationWhenMinimized;
            set => Save(() => Settings.ShowNotificationWhenMinimized = value);
        }

        public bool PermanentSyncMinTrayNotification
        {
            get => Settings.PermanentSyncMinTrayNotification;
            set => Save(() => Settings.PermanentSyncMinTrayNotification = value);
        }

        public bool MinToTrayOnStartup
        {
            get => Settings.MinToTrayOnStartup;
            set => Save(() => Settings.MinToTrayOnStartup = value);
        }

        public bool StartWithWindows
        {
            get => Settings.StartWithWindows;
            set
            {
                try
                {
                    // The entry is built for the path of the running executable, so it is created
                    // or deleted for this program only.
                    var entry = AutostartEntryFactory.GetAutostartRegistryEntry(AbstractApplication.AppInformation,
                        AbstractApplication.AppInformation.AppName, Assembly.GetEntryAssembly().Location);
                    if (value) entry.CreateEntry();
                    else entry.DeleteEntry();
                }
                catch (Exception ex)
                {
                    // A failed registry change returns before Save, so the stored flag keeps its
                    // old value and no property change is raised.
                    _log.Error("Changing the autostart entry failed.", ex);
                    return;
                }
                Save(() => Settings.StartWithWindows = value);
            }
        }

        public bool CloseToTrayOnClose
        {
            get => Settings.CloseToTrayOnClose;
            set => Save(() => Settings.CloseToTrayOnClose = value);
        }

        public bool IgnoreHiddenFiles
        {
            get => Settings.IgnoreHiddenFiles;
            set
            {
                // Saving comes first; the flag is still passed to the sync jobs even when writing
                // the settings file failed, because Save only logs that failure.
                Save(() => Settings.IgnoreHiddenFiles = value);
                _settingsHelper.ApplyHiddenFilesFlagChangeForAllSyncJobs(value);
            }
        }

        public bool IgnoreSystemFiles
        {
            get => Settings.IgnoreSystemFiles;
            set
            {
                Save(() => Settings.IgnoreSystemFiles = value);
                _settingsHelper.ApplySystemFilesFlagChangeForAllSyncJobs(value);
            }
        }

        public bool DeleteToRecycleBin
        {
            get => Settings.DeleteToRecycleBin;
            set
            {
                Save(() => Settings.DeleteToRecycleBin = value);
                _settingsHelper.ApplyRecyclebinFlagChangeForAllSyncJobs(value);
            }
        }

        public int PollingDurationInSeconds
        {
            get => Settings.PollingDurationInSeconds;
            set => Save(() => Settings.PollingDurationInSeconds = value);
        }

        public bool StopJobOnError
        {
            get => Settings.StopJobOnError;
            set
            {
                Save(() => Settings.StopJobOnError = value);
                _settingsHelper.ApplyStopJobOnErrorFlagChangeForAllSyncJobs(value);
            }
        }

        public void InvokePropertyChangedFromExtern(string name)
        {
            OnPropertyChanged(name);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property, so a call from the
        /// IgnoreHiddenFiles setter raises the change for "IgnoreHiddenFiles".
        /// </summary>
        private void Save(Action change, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The new value goes into the in-memory settings before the save, so it stays in
            // effect even if writing the file throws.
            change();
            try
            {
                Settings.Save();
            }
            catch (Exception ex)
            {
                _log.Error("Saving settings failed.", ex);
            }
            // Raised after the save attempt whether or not it succeeded, so the view rereads the
            // getter, which now returns the new value.
            OnPropertyChanged(propertyName);
        }
    }
}
