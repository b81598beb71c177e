/*
 * Implementation of the settings view-model interface that keeps each option in a plain
 * auto-property, with no validation, no persistence and no change notification.
 */
using SyncManager.Database;
using SyncManager.Interfaces.Services;
using SyncManager.Interfaces.ViewModels;
using System.ComponentModel;

namespace SyncManager.ViewModel.Mocks
{
    public class MockSettingsViewModel : ISettingsViewModel, INotifyPropertyChanged
    {
        public bool ShowNotificationWhenMinimized { get; set; }
        public bool PermanentSyncMinTrayNotification { get; set; }
        public bool MinToTrayOnStartup { get; set; }
        public bool StartWithWindows { get; set; }
        public bool CloseToTrayOnClose { get; set; }
        public bool IgnoreHiddenFiles { get; set; }
        public bool IgnoreSystemFiles { get; set; }
        public bool DeleteToRecycleBin { get; set; }
        public int PollingDurationInSeconds { get; set; }
        public bool StopJobOnError { get; set; }

        /// <summary>
        /// Nothing in this class raises this event: the setters are auto-properties and the method
        /// below is empty.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The body is empty, so a caller asking for a notification by property name gets no event.
        /// </summary>
        public void InvokePropertyChangedFromExtern(string name)
        {
        }
    }
}
