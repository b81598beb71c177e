/*
 * Represents one entry in a sync log: the file acted on, the action, when it happened, progress
 * and any error. Every settable property except Id raises PropertyChanged, so a bound view stays
 * current. Setting FilePath also derives FileName, and ToString formats the entry as a one-line
 * text record.
 */
using System;
using System.ComponentModel;
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using System.IO;
using System.Runtime.CompilerServices;

namespace SyncManager.Global.Model
{
    public class LogItem : INotifyPropertyChanged
    {
        // fields
        private long _id = -1;
        private string _fileName;
        private string _targetPath;
        private DateTime _lastSync;
        private int _syncProgress;
        private bool _isSyncing;
        private string _filePath;
        private string _errorMessage;
        private bool _hasError;
        private SyncAction _syncAction;


        // events
        public event PropertyChangedEventHandler PropertyChanged;


        // properties
        public long Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// FileName is set only here, so it always follows the last FilePath; e.g. "C:\a\b.txt"
        /// gives "b.txt".
        /// </summary>
        public string FilePath { get { return _filePath; } set { _filePath = value; FileName = Path.GetFileName(value); NotifyPropertyChanged(); } }

        public string FileName
        {
            get { return _fileName; }
            private set { _fileName = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Computed on every read with a 1000-character limit, so paths up to that length come back
        /// unchanged; it raises no change notification of its own.
        /// </summary>
        public string FullNameCutted => IODisplayHelper.CompactPath(FilePath, 1000);
        

        public string TargetPath { get { return _targetPath; } set { _targetPath = value; NotifyPropertyChanged(); } }

        public DateTime LastSync { get { return _lastSync; } set { _lastSync = value; NotifyPropertyChanged(); } }

        public int SyncProgress { get { return _syncProgress; } set { _syncProgress = value; NotifyPropertyChanged(); } }

        public bool IsSyncing { get { return _isSyncing; } set { _isSyncing = value; NotifyPropertyChanged(); } }

        public bool HasError { get => _hasError; set { _hasError = value; NotifyPropertyChanged(); } }

        public SyncAction SyncAction { get => _syncAction; set { _syncAction = value; NotifyPropertyChanged(); } }

        public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; NotifyPropertyChanged(); } }

        public override string ToString()
        {
            // Without an error, the target is appended only when TargetPath is non-empty; with an
            // error, the text is the combined path and file name followed by ErrorMessage.
            if (!HasError)
                if(TargetPath == null || TargetPath == "")
                    return $"{LastSync}: {SyncAction.ToString()}: {FileName} from {FilePath}";
                else
                    return $"{LastSync}: {SyncAction.ToString()}: {FileName} from {FilePath} to {TargetPath}";
            else
                return $"{Path.Combine(FilePath, FileName)}: {ErrorMessage}";
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
