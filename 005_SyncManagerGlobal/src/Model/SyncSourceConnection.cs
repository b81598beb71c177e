/*
 * Links a left and a right SyncSource with a SyncDirection and notifies bound views when any of
 * the three is replaced; changes inside a source are raised by that source, not here.
 */
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyncManager.Global.Model
{
    public class SyncSourceConnection : INotifyPropertyChanged
    {

        #region Fields
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; } = Guid.NewGuid();

        private SyncSource _leftSyncSource;
        private SyncSource _rightSyncSource;
        private SyncDirection _syncDirection;
        #endregion Fields

        #region Properties
        
        public SyncSource LeftSyncSource  { get => _leftSyncSource; set { _leftSyncSource = value; NotifyPropertyChanged(); } }
        public SyncSource RightSyncSource { get => _rightSyncSource; set { _rightSyncSource = value; NotifyPropertyChanged();} }
        #endregion Properties
        
        public SyncDirection SyncDirection { get => _syncDirection; set { _syncDirection = value; NotifyPropertyChanged(); } }

        public override string ToString()
        {
            // Both sources must be set, since a null one throws here; the result looks like
            // "LeftLocation: C:\a| RightLocation: E:\b | SyncDirection: " followed by the
            // direction's enum name.
            return $"LeftLocation: {LeftSyncSource.Location}| RightLocation: {RightSyncSource.Location} | SyncDirection: {SyncDirection.ToString()}";
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
