/*
 * Tracks the log of one sync run: its entries, whether any error occurred, and a current and total
 * item count for progress, with notifications for the flag and both counters.
 */
using SyncManager.Global.Enums;
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SyncManager.Global.Model
{
    public class SyncLog : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Set to the creation time. LastSync, Id and LogItems raise no PropertyChanged, so later
        /// assignments to them go unseen by bindings, while the collection itself reports items
        /// being added and removed.
        /// </summary>
        public DateTime LastSync { get; set; } = DateTime.Now;

        public ObservableCollection<LogItem> LogItems { get; set; } = new ObservableCollection<LogItem>();

        private bool _hasError;
        private int _currentSyncItemCount;
        private int _totalSyncItemCount;

        public bool HasError { get => _hasError; set { _hasError = value; NotifyPropertyChanged(); } }
        public int CurrentSyncItemCount { get => _currentSyncItemCount; set { _currentSyncItemCount = value; NotifyPropertyChanged(); } }
        public int TotalSyncItemCount { get => _totalSyncItemCount; set { _totalSyncItemCount = value; NotifyPropertyChanged(); } }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
