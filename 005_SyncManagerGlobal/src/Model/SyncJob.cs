/*
 * Describes one configured synchronisation job: a title, the pair of sources and the direction,
 * filtering and deletion options, a polling interval, and its current status, log, error and scan
 * progress. Each property raises PropertyChanged when set, so views can bind to it. The full
 * constructor fills in the settings, sets the status to None and starts a fresh SyncLog, while the
 * parameterless one leaves those to be assigned afterwards. DeprecateTalnorexSyncJob forwards the
 * job's two source locations to SyncObject together with the application's local data folder.
 */
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using TalnoRex;
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyncManager.Global.Model
{
    public class SyncJob : INotifyPropertyChanged
    {
        #region Fields
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each instance gets a new Guid; the public setter lets a stored value replace it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        private string _title;

        private bool _isOnDemand;
        private bool _ignoreHiddenFiles;
        /// <summary>
        /// Reparse points are ignored by default, and neither constructor changes this flag.
        /// </summary>
        private bool _ignoreReparsePoints = true;
        private bool _stopJobOnError;
        private bool _ignoreSystemFiles;

        private SyncJobError _syncJobError;

        /// <summary>
        /// The 120-second default is written to the field directly, so it does not pass through the
        /// clamp in PollingDurationInSeconds.
        /// </summary>
        private int _pollingDurationInSeconds = 120;

        private bool _deleteToRecycleBin;

        private SyncLog _syncLog;

        private SyncSourceConnection _syncSourceConnection;

        private SyncStatus _syncStatus;

        private bool _triggeredManually;

        private long _scanProgress;
        #endregion Fields

        #region Properties
        public long ScanProgress { get => _scanProgress; set { _scanProgress = value; NotifyPropertyChanged(); } }
        public string Title { get => _title; set { _title = value; NotifyPropertyChanged(); } }
        public SyncJobError SyncJobError { get => _syncJobError; set { _syncJobError = value; NotifyPropertyChanged(); } }
        public SyncSourceConnection SyncSourceConnection { get => _syncSourceConnection; set { _syncSourceConnection = value; NotifyPropertyChanged(); } }
        public int PollingDurationInSeconds { get => _pollingDurationInSeconds; set { 
                // Clamps to the POLLINGDURATION_MIN to POLLINGDURATION_MAX range. A value below
                // the minimum is stored as the minimum and one above the maximum as the maximum,
                // and the notification is raised in every case, even when the value was clamped.
                if(value < Constants.POLLINGDURATION_MIN)
                {
                    _pollingDurationInSeconds = Constants.POLLINGDURATION_MIN;
                }else if(value > Constants.POLLINGDURATION_MAX)
                {
                    _pollingDurationInSeconds = Constants.POLLINGDURATION_MAX;
                }
                else
                {
                    _pollingDurationInSeconds = value;
                }
                NotifyPropertyChanged();
            }
        }
        public bool IgnoreHiddenFiles { get => _ignoreHiddenFiles; set { _ignoreHiddenFiles = value; NotifyPropertyChanged(); } }
        public bool StopJobOnError { get => _stopJobOnError; set { _stopJobOnError = value; NotifyPropertyChanged(); } }
        public bool IgnoreSystemFiles { get => _ignoreSystemFiles;
                set { _ignoreSystemFiles = value; NotifyPropertyChanged(); } }
        public bool IgnoreReparsePoints { get => _ignoreReparsePoints; set { _ignoreReparsePoints = value; NotifyPropertyChanged(); } }
        public bool DeleteToRecycleBin { get => _deleteToRecycleBin; set { _deleteToRecycleBin = value; NotifyPropertyChanged(); } }
        public bool IsOnDemand { get => _isOnDemand; set { _isOnDemand = value; NotifyPropertyChanged(); } }
        public SyncLog SyncLog { get => _syncLog; set { _syncLog = value; NotifyPropertyChanged(); } }
        public SyncStatus SyncStatus { get => _syncStatus; set { _syncStatus = value; NotifyPropertyChanged(); } }
        public bool TriggeredManually { get => _triggeredManually; set { _triggeredManually = value; NotifyPropertyChanged(); } }
        #endregion Properties
        
        /// <summary>
        /// Leaves SyncSourceConnection, SyncLog and SyncJobError null and SyncStatus at its
        /// default, so they have to be assigned separately.
        /// </summary>
        public SyncJob()
        { }
        public SyncJob(string title,
            SyncSourceConnection syncSourceConnection,
            bool ignoreHiddenFiles,
            bool ignoreSystemFiles,
            bool deleteToRecycleBin,            
            bool stopJobOnError,            
            int pollingDurationInSeconds,
            bool isOnDemand = false,
            bool triggeredManually = false)
        {
            Title = title;
            SyncSourceConnection = syncSourceConnection;
            IgnoreHiddenFiles = ignoreHiddenFiles;
            IgnoreSystemFiles = ignoreSystemFiles;
            DeleteToRecycleBin = deleteToRecycleBin;
            IsOnDemand = isOnDemand;
            TriggeredManually = triggeredManually;
            SyncStatus = SyncStatus.None;

            PollingDurationInSeconds=pollingDurationInSeconds;
            StopJobOnError = stopJobOnError;

            // Every job built through this constructor starts with an empty log, while
            // SyncJobError is not set and stays null.
            SyncLog = new SyncLog();
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void DeprecateTalnorexSyncJob(AppInformation appInformation, string leftSource, string rightSource)
        {
            // jsonLocation is the application's local app data folder, resolved from
            // appInformation.
            var jsonLocation = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation);

            SyncObject.DeprecateSyncJob(jsonLocation, leftSource, rightSource);
        }
    }
}
