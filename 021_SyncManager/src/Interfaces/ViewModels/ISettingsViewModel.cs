/*
 * Application and sync settings exposed for binding, with change notification through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace SyncManager.Interfaces.ViewModels
{
    public interface ISettingsViewModel : INotifyPropertyChanged
    {
        bool ShowNotificationWhenMinimized { get; set; }
        bool PermanentSyncMinTrayNotification { get; set; }
        bool MinToTrayOnStartup { get; set; }
        bool StartWithWindows { get; set; }
        bool CloseToTrayOnClose { get; set; }

        bool IgnoreHiddenFiles { get; set; }
        bool IgnoreSystemFiles { get; set; }
        bool DeleteToRecycleBin { get; set; }
        /// <summary>
        /// The unit is seconds, as the name says.
        /// </summary>
        int PollingDurationInSeconds { get; set; }
        bool StopJobOnError { get; set; }

        /// <summary>
        /// Lets code outside the view model raise PropertyChanged for a named property.
        /// </summary>
        void InvokePropertyChangedFromExtern(string name);
    }
}
