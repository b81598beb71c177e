/*
 * Shared state for every kind of autostart entry: name, path, arguments, location, status, start
 * user, autorun type and user rating. Each setter raises PropertyChanged so that bound views
 * refresh. Subclasses supply the existence check, creation, deletion, status and start-user
 * changes, and cloning. Equality rests on GetHashCode, which combines name, path, arguments, the
 * concrete type and the autorun type. Status, location, start user and rating therefore play no
 * part in whether two entries are equal.
 */
#region

using System;
using System.ComponentModel;
using VelneRa.Enums;
using VelneRa.Interfaces;

#endregion

namespace VelneRa.Base
{
    public abstract class AutostartEntryBase : IAutostartEntry, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Starts at -2. RatingHelper.LoadRatingUrl treats -2 and -1 alike and opens the rating
        /// page rather than the comments page for them.
        /// </summary>
        private int _userRating = -2;
        private string _name;
        private string _path;
        private string _arguments;
        private Location _location;
        private Status _status;
        private StartUser _startUser;
        private AutorunType _autorunType;

        public abstract bool Exists { get; }
        public abstract void Create();
        public abstract void Delete();
        public abstract void ChangeStatus(Status newStatus);

        public abstract void ChangeStartUser(StartUser newStartUser);
        public abstract IAutostartEntry Clone();


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local first means a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                OnPropertyChanged("Path");
            }
        }

        /// <summary>
        /// Joins the path and arguments with one space, adding no quotes. For example, Path
        /// "C:\a.exe" and Arguments "/s" give "C:\a.exe /s". With no arguments, the bare path is
        /// returned.
        /// </summary>
        public string PathWithParameter
        {
            get
            {
                if (string.IsNullOrEmpty(Arguments))
                {
                    return Path;
                }
                else
                {
                    return Path + " " + Arguments;
                }
            }
        }

        public string Arguments
        {
            get { return _arguments; }
            set
            {
                _arguments = value;
                OnPropertyChanged("Arguments");
            }
        }

        /// <summary>
        /// Only Activated and Delayed count as enabled; every other status gives false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (Status == Status.Activated || Status == Status.Delayed)
                {
                    return true;
                }

                return false;

            }
        }

        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        public Status Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
                // IsEnabled is derived from Status, so its change is announced as well, or
                // bindings to it would go stale.
                OnPropertyChanged("IsEnabled");
            }
        }

        public StartUser StartUser
        {
            get { return _startUser; }
            set
            {
                _startUser = value;
                OnPropertyChanged("StartUser");
            }
        }


        public AutorunType AutorunType
        {
            get { return _autorunType; }
            set
            {
                _autorunType = value;
                OnPropertyChanged("AutorunType");
            }
        }

        public int UserRating
        {
            get
            {
                return _userRating;
            }
            set
            {
                _userRating = value;
                OnPropertyChanged("UserRating");
            }
        }

        public override string ToString()
        {
            return Name + " : "+AutorunType.ToString() + " : " + Status.ToString();
        }

        /// <summary>
        /// Uses the usual 17/23 combining scheme. Null and empty strings are skipped, so an entry
        /// with a null name hashes the same as one with an empty name. Including GetType keeps
        /// entries of different subclasses apart even when all their text fields match.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (!string.IsNullOrEmpty(Name))
            {
                hash = hash * 23 + Name.GetHashCode();
            }

            if (!string.IsNullOrEmpty(Path))
            {
                hash = hash * 23 + Path.GetHashCode();
            }

            if (!string.IsNullOrEmpty(Arguments))
            {
                hash = hash * 23 + Arguments.GetHashCode();
            }
            hash = hash * 23 + GetType().GetHashCode();
            hash = hash * 23 + AutorunType.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Explicit ICloneable member that forwards to the typed abstract Clone, so callers that
        /// see only ICloneable get the subclass copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public override bool Equals(object obj)
        {
            return obj is AutostartEntryBase && Equals(obj as AutostartEntryBase);
        }

        /// <summary>
        /// Two entries are equal exactly when their hash codes match; no field-by-field comparison
        /// follows.
        /// </summary>
        public bool Equals(AutostartEntryBase other)
        {
            return other != null && GetHashCode() == other.GetHashCode();
        }
    }
}
