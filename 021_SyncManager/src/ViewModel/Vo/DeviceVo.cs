/*
 * Describes a device that locations live on. Its properties raise change notifications only on
 * real changes. Equality and hashing depend on RootPath alone, so two instances with the same
 * RootPath are equal even when Id, Name or DeviceType differ. The == and != operators follow the
 * same rule and treat two nulls as equal.
 */
using AlbeLix.ViewModels;
using DorvoTia.Model;
using System;
using JetBrains.Annotations;

namespace SyncManager.ViewModel.Vo
{
    public class DeviceVo : NotifyingValueObject
    {
        private DeviceType _deviceType;
        private string _id;
        private string _rootPath;
        private bool _isNewEntry;
        private LogicalDiskVo _logicalDisk;

        public string Name { get; set; }

        public override string ToString()
        {
            // Falls back from Name to RootPath to Id, and returns null when all three are null.
            return Name??RootPath??Id;
        }

        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType) return;
                _deviceType = value;
                OnPropertyChanged();
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public string RootPath
        {
            get { return _rootPath; }
            set
            {
                if (value == _rootPath) return;
                _rootPath = value;
                OnPropertyChanged();
            }
        }

        public bool IsNewEntry
        {
            get { return _isNewEntry; }
            set
            {
                if (value.Equals(_isNewEntry)) return;
                _isNewEntry = value;
                OnPropertyChanged();
            }
        }

        public LogicalDiskVo LogicalDisk
        {
            get { return _logicalDisk; }
            set
            {
                if (Equals(value, _logicalDisk)) return;
                _logicalDisk = value;
                OnPropertyChanged();
            }
        }

        


        #region Equality members
        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceVo);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base
        /// instance, even with the same RootPath.
        /// </summary>
        public bool Equals(DeviceVo p)
        {
            if (Object.ReferenceEquals(p, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return (RootPath == p.RootPath);
        }

        public override int GetHashCode()
        {
            // A null RootPath hashes to 0, which stays consistent with Equals treating two null
            // RootPaths as equal.
            return (RootPath)?.GetHashCode() ?? 0;
        }

        public static bool operator ==(DeviceVo lhs, DeviceVo rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }
                // Only the left side is null.
                return false;
            }
            // Equals handles rhs being null.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(DeviceVo lhs, DeviceVo rhs)
        {
            return !(lhs == rhs);
        }
#endregion
    }
}
