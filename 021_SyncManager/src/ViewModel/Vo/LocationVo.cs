/*
 * Represents a folder on a device, identified by FolderId, with Path relative to the device's
 * RootPath. Path, FolderId and Name take part in XML serialization. DeviceVo, IsConnected,
 * FileSystemWatcher and NotUsedAnymore are marked XmlIgnore and exist only in memory.
 */
using AlbeLix.ViewModels;
using System.IO;
using System.Xml.Serialization;

namespace SyncManager.ViewModel.Vo
{
    public class LocationVo : NotifyingValueObject
    {
        private string _path;
        private string _folderId;
        private string _name;
        private DeviceVo _deviceVo;
        private bool _isConnected;

        public LocationVo()
        {
            // Starts with an empty DeviceVo, so DeviceVo is null only if null is assigned later.
            _deviceVo = new DeviceVo();
        }

        [XmlIgnore]
        public bool NotUsedAnymore { get; set; }

        [XmlIgnore]
        public FileSystemWatcher FileSystemWatcher { get; set; }

        public string GetCompletePath()
        {
            if (DeviceVo == null)
                return "";

           // Joins RootPath and Path with the platform separator and normalizes the result: a
           // RootPath of "D:" and a Path of "Data" give "D:\Data".
           return System.IO.Path.GetFullPath(DeviceVo.RootPath + System.IO.Path.DirectorySeparatorChar + Path);
        }

        [XmlIgnore]
        public DeviceVo DeviceVo
        {
            get { return _deviceVo; }
            set
            {
                // DeviceVo equality compares RootPath only, so assigning a different device with
                // the same RootPath is ignored and the old instance is kept.
                if (Equals(value, _deviceVo)) return;
                _deviceVo = value;
                OnPropertyChanged();
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                if (value == _path) return;
                _path = value;
                OnPropertyChanged();
            }
        }

        public string FolderId
        {
            get { return _folderId; }
            set
            {
                if (value == _folderId) return;
                _folderId = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value == _isConnected) return;
                _isConnected = value;
                OnPropertyChanged();
            }
        }

        public override string ToString()
        {
            // Falls back from Name to Path to FolderId, and finally to a fixed text, so the result
            // is never null.
            return Name??Path ?? FolderId ?? "Unknown Location";
        }
    }
}
