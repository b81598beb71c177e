/*
 * Describes one side of a sync: its location, drive type, drive letter, volume serial, source type
 * and whether it is currently available. SyncSourceHelper.GetSyncSource fills in the location,
 * drive type, letter and serial from a path.
 */
using TalnoRex.Helpers;
using SyncManager.Global.Enums;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.IO;

namespace SyncManager.Global.Model
{
    public class SyncSource : INotifyPropertyChanged
    {
        #region Fields
        public event PropertyChangedEventHandler PropertyChanged;
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// A new source counts as available until something sets this to false.
        /// </summary>
        private bool _isAvailable = true;
        private string _location;
        private SyncSourceType _syncSourceType;
        private DriveType _driveType;
        #endregion Fields

        #region Properties
        public SyncSourceType SyncSourceType { get => _syncSourceType; set { _syncSourceType = value; NotifyPropertyChanged(); } }
        public DriveType DriveType { get => _driveType; set { _driveType = value; NotifyPropertyChanged(); } }
        
        /// <summary>
        /// Unlike the other properties, DriveLetter and VolumeSerialNumber are plain
        /// auto-properties and raise no change notification.
        /// </summary>
        public string DriveLetter { get; set; }
        public string VolumeSerialNumber { get; set; }
        public string Location { get => _location; set { _location = value; NotifyPropertyChanged(); } }
        public bool IsAvailable { get => _isAvailable; set { _isAvailable = value; NotifyPropertyChanged(); } }
        #endregion Properties
        

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
