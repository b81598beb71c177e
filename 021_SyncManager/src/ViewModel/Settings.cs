/*
 * Holds the user-editable application settings as a bindable object. Each stored property compares
 * the incoming value with its backing field and raises PropertyChanged only when the value really
 * changes, so bound views and listeners react once per edit. One such listener is the sync jobs
 * model, which watches SyncTime and SyncDay. Members that only have a getter or carry XmlIgnore
 * are read fresh on each access from the application information, the task scheduler helper or the
 * registration API, and they hold no state of their own. The constructor supplies defaults that
 * later property assignments can overwrite.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using AlbeLix.Collections;
using AlbeLix.Helper;
using DorvoTia.Model.Api;
using LordaNia.ViewModels;
using PrinoTia.Model.Api;
using AbTaskScheduler;
using JetBrains.Annotations;
using BelnoNix;

namespace SyncManager.ViewModel
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Only this field and _syncDay feed the scheduled task that the sync jobs model creates
        /// for Daily and Weekly automation.
        /// </summary>
        private DateTime _syncTime;
        private DayOfWeek _syncDay;
        private Guid _instalationId;
        private int _toolTipCounter;
        private bool _showToolTips;
        private ResourceDictionary _layoutResource;
        private DateTime _lastShowExpire;
        private int _intervall;
        private bool _showProgress;
        private bool _fileAttributesHidden;
        private bool _fileAttributesSystem;
        private bool _fileAttributesReadOnly;
        private bool _useShadowCopy;
        private LanguageViewModel _language;
        private bool _logInformation;
        private bool _logSuccess;
        private bool _logErrors;
        private string _email;
        private bool _sendEmail;
        private bool _autoUpdates;
        private string _updateUrl;

        /// <summary>
        /// Returns all seven DayOfWeek values in enum order, Sunday through Saturday, as the
        /// choices for SyncDay; a new array is built on every read.
        /// </summary>
        [XmlIgnore]
        public Array SyncDays => Enum.GetValues(typeof(DayOfWeek));
        /// <summary>
        /// Created empty by the constructor, so it is not null unless a caller assigns null through
        /// the public setter.
        /// </summary>
        public SerializableDictionary<string, DateTime> InstallationDates { get; set; }
        /// <summary>
        /// Has no setter, so it is read from the application information on every access.
        /// </summary>
        public string Year => AbstractApplication.Information.Year;

        /// <summary>
        /// XmlIgnore keeps this value out of XML serialization, so it lives only in memory.
        /// </summary>
        [XmlIgnore]
        public string UpdateUrl
        {
            get { return _updateUrl; }
            set
            {
                // String == compares contents, so assigning equal text raises no event even when
                // the instance differs.
                if (value == _updateUrl) return;
                _updateUrl = value;
                OnPropertyChanged();
            }
        }

        public bool AutoUpdates
        {
            get { return _autoUpdates; }
            set
            {
                if (value == _autoUpdates) return;
                _autoUpdates = value;
                OnPropertyChanged();
            }
        }

        public bool SendEmail
        {
            get { return _sendEmail; }
            set
            {
                if (value == _sendEmail) return;
                _sendEmail = value;
                OnPropertyChanged();
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Evaluated on every read; the result is not cached, so a bound view sees the current
        /// state only when it re-reads.
        /// </summary>
        public bool IsAdministrator => ApplicationHelper.IsAdministrator();

        public Settings()
        {
            InstallationDates = new SerializableDictionary<string, DateTime>();
            // The default is today's date at 18:00:00 local time, taken when the object is built.
            _syncTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 00, 00);
            // LastShowExpire starts at the moment of construction.
            _lastShowExpire = DateTime.Now;
            _intervall = 5;
            _showProgress = true;
            _toolTipCounter = 10;
            _showToolTips = true;
            // Every new Settings instance gets a fresh random Guid until InstalationId is
            // assigned.
            _instalationId = Guid.NewGuid();
            // All three attribute flags start true, so ExcludedAttributes begins as Hidden |
            // System | ReadOnly.
            _fileAttributesHidden = true;
            _fileAttributesSystem = true;
            _fileAttributesReadOnly = true;
        }

        /// <summary>
        /// Queries the task scheduler service state on each read instead of caching it.
        /// </summary>
        [XmlIgnore]
        public bool AllowTaskSchedule => TaskSchedulerHelper.IsServiceRunning();

        

        public bool FileAttributesHidden
        {
            get { return _fileAttributesHidden; }
            set
            {
                if (value == _fileAttributesHidden) return;
                _fileAttributesHidden = value;
                OnPropertyChanged();
            }
        }

        public bool UseShadowCopy
        {
            get { return _useShadowCopy; }
            set
            {
                if (value.Equals(_useShadowCopy)) return;
                _useShadowCopy = value;
                OnPropertyChanged();
            }
        }

        public bool FileAttributesSystem
        {
            get { return _fileAttributesSystem; }
            set
            {
                if (value == _fileAttributesSystem) return;
                _fileAttributesSystem = value;
                OnPropertyChanged();
            }
        }

        public bool FileAttributesReadOnly
        {
            get { return _fileAttributesReadOnly; }
            set
            {
                if (value == _fileAttributesReadOnly) return;
                _fileAttributesReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Combines the three flag properties into one FileAttributes mask on each read. For
        /// example, with Hidden true, System false and ReadOnly true, the mask is Hidden |
        /// ReadOnly. With all three false it is 0, meaning no flags are set.
        /// </summary>
        [XmlIgnore]
        public FileAttributes ExcludedAttributes
        {
            get
            {
                // Starts at zero so that each enabled flag can be ORed in independently.
                FileAttributes result =0;
                
                if (FileAttributesHidden)
                {
                    result |= FileAttributes.Hidden;
                }

                if (FileAttributesSystem)
                {
                    result |= FileAttributes.System;
                }

                if (FileAttributesReadOnly)
                {
                    result |= FileAttributes.ReadOnly;
                }

                return result;
            }
        }

        public DateTime SyncTime
        {
            get { return _syncTime; }
            set
            {
                // DateTime.Equals compares ticks only, so two values at the same instant but with
                // different Kind count as equal and raise no event.
                if (value.Equals(_syncTime)) return;
                _syncTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor leaves _syncDay unset, so it starts at the default DayOfWeek value,
        /// Sunday.
        /// </summary>
        public DayOfWeek SyncDay
        {
            get { return _syncDay; }
            set
            {
                if (value == _syncDay) return;
                _syncDay = value;
                OnPropertyChanged();
            }
        }

        
        
        public int ToolTipCounter
        {
            get { return _toolTipCounter; }
            set
            {
                if (value == _toolTipCounter) return;
                _toolTipCounter = value;
                OnPropertyChanged();
            }
        }

        public Guid InstalationId
        {
            get { return _instalationId; }
            set
            {
                if (value.Equals(_instalationId)) return;
                _instalationId = value;
                OnPropertyChanged();
            }
        }

        public LanguageViewModel Language
        {
            get { return _language; }
            set
            {
                // The static object.Equals handles null on either side and otherwise defers to the
                // value's own Equals.
                if (Equals(value, _language)) return;
                _language = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnore]
        public string Version => AbstractApplication.Information.Version;

        /// <summary>
        /// Calls the registration API on each read; the result is neither stored nor cached.
        /// </summary>
        [XmlIgnore]
        public int ExpiresInDays => RegistrationApi.GetDaysUntilProgramExpires(AbstractApplication.Information, 30, false);

        public DateTime LastShowExpire
        {
            get { return _lastShowExpire; }
            set
            {
                if (value.Equals(_lastShowExpire)) return;
                _lastShowExpire = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 5 from the constructor.
        /// </summary>
        public int Intervall
        {
            get { return _intervall; }
            set
            {
                if (value == _intervall) return;
                _intervall = value;
                OnPropertyChanged();
            }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (value.Equals(_showProgress)) return;
                _showProgress = value;
                OnPropertyChanged();
            }
        }
        public bool LogErrors
        {
            get { return _logErrors; }
            set
            {
                if (value == _logErrors) return;
                _logErrors = value;
                OnPropertyChanged();
            }
        }

        public bool LogSuccess
        {
            get { return _logSuccess; }
            set
            {
                if (value == _logSuccess) return;
                _logSuccess = value;
                OnPropertyChanged();
            }
        }

        public bool LogInformation
        {
            get { return _logInformation; }
            set
            {
                if (value == _logInformation) return;
                _logInformation = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
