/*
 * Keeps the list of sync jobs, loads and saves it as XML under the local application data folder,
 * and maps the jobs' automation choices onto one Windows scheduled task. FetchModel must run
 * first: it creates the timer that HasRecurringJobs switches, wires up collection, job and
 * settings notifications, and computes the next job id. After that, adding or removing jobs,
 * changing a job's Automation, or changing SyncTime or SyncDay recomputes the highest automation
 * level and creates or deletes the task. Each job's IsSyncing change is rolled up into the model's
 * IsSyncing. StoreModel writes the collection back to the file that FetchModel located.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using JetBrains.Annotations;
using BelnoNix;
using SyncManager.ViewModel.Commands;
using SyncManager.ViewModel.Vo;
using Timer = System.Timers.Timer;

namespace SyncManager.ViewModel
{
    public class SyncJobsModel : INotifyPropertyChanged
    {
        private const string XmlFileName = "SyncJobs.xml";
        /// <summary>
        /// Holds one more than the highest Id loaded; CreateNewJob hands it out and then increments
        /// it.
        /// </summary>
        private ulong _nextSyncJobId;
        private SyncJobVo _currentJob;
        private bool _isSyncing;
        private bool _hasRecurringJobs;
        private Timer _automatedSyncTimer;
        private bool _hasAutomatedJobs;
        /// <summary>
        /// Holds the last automation level passed through CheckAutomation, so the task is rebuilt
        /// only when the level changes.
        /// </summary>
        private Automation _highestAutomation;
        private ObservableCollection<SyncJobVo> _syncJobs;
        /// <summary>
        /// Set by FetchModel; StoreModel reuses it as the save folder.
        /// </summary>
        private string FilePath { get; set; }

        /// <summary>
        /// Moves the job handler from removed jobs to added jobs, then re-evaluates automation
        /// because the set of jobs changed.
        /// </summary>
        private void SyncJobsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (notifyCollectionChangedEventArgs.OldItems != null)
            {
                foreach (var job in notifyCollectionChangedEventArgs.OldItems)
                {
                    ((SyncJobVo)job).PropertyChanged -= JobOnPropertyChanged;
                }
            }

            if (notifyCollectionChangedEventArgs.NewItems != null)
            {
                foreach (SyncJobVo job in notifyCollectionChangedEventArgs.NewItems)
                {
                    job.PropertyChanged += JobOnPropertyChanged;
                }
            }


            CheckAutomation();
        }

        private void JobOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Recomputed from every job instead of copied from the sender. For example, if two
            // jobs are syncing and one finishes, Any still finds the other, so IsSyncing stays
            // true.
            if (propertyChangedEventArgs.PropertyName == "IsSyncing")
            {
                IsSyncing = SyncJobs.Any(job => job.IsSyncing);
            }

            if (propertyChangedEventArgs.PropertyName == "Automation")
            {
                CheckAutomation();
            }
        }

        /// <summary>
        /// Calls CreateWindowsTask only when the level changes. For example, adding a Daily job
        /// while an Automatic job exists keeps the level at Automatic, so the task is left as is.
        /// </summary>
        private void CheckAutomation()
        {
            var automation = GetHighestAutomation();

            if (_highestAutomation != automation)
            {
                CreateWindowsTask(automation);
            }

            _highestAutomation = automation;
        }

        /// <summary>
        /// Picks the strongest automation among the jobs in the order Automatic, Daily, Weekly,
        /// None. As a side effect it sets HasAutomatedJobs, which is true only for Automatic, and
        /// HasRecurringJobs, which is true for any level but None and switches the timer. For
        /// example, Weekly and Daily jobs give Daily, with HasAutomatedJobs false and
        /// HasRecurringJobs true.
        /// </summary>
        private Automation GetHighestAutomation()
        {
            if (SyncJobs.Any(job => job.Automation == Automation.Automatic))
            {
                const Automation automation = Automation.Automatic;
                HasAutomatedJobs = true;
                HasRecurringJobs = true;
                return automation;
            }

            if (SyncJobs.Any(job => job.Automation == Automation.Daily))
            {
                const Automation automation = Automation.Daily;
                HasAutomatedJobs = false;
                HasRecurringJobs = true;
                return automation;
            }

            if (SyncJobs.Any(job => job.Automation == Automation.Weekly))
            {
                const Automation automation = Automation.Weekly;
                HasAutomatedJobs = false;
                HasRecurringJobs = true;
                return automation;
            }


            const Automation none = Automation.None;
            HasAutomatedJobs = false;
            HasRecurringJobs = false;
            return none;
        }

        /// <summary>
        /// Deletes the shared task and passes cleanup through. Any exception is logged and turned
        /// into a false result.
        /// </summary>
        public static bool DeleteWindowsTaskService(bool cleanup = false)
        {
            string taskName = WindowsTaskName;

            try
            {
                AbTaskScheduler.TaskSchedulerHelper.DeleteTask(AbstractApplication.Information, taskName, cleanup);
            }
            catch (Exception exception)
            {
                CytaLin.Log.Instance.Error("DeleteWindowsTaskService:" + exception);
                return false;
            }
            return true;
        }

        /// <summary>
        /// All levels use the same task name and start this assembly with the silent parameter.
        /// Automatic runs at user logon, Daily at Settings.SyncTime, and Weekly at SyncTime on
        /// SyncDay; any other value deletes the task.
        /// </summary>
        private void CreateWindowsTask(Automation automation)
        {
            string taskName = WindowsTaskName;
            // TryFindResource returns null for a missing key, and concatenating null yields just
            // the title followed by " - ".
            string taskDescription = AbstractApplication.Information.Title + " - " + Application.Current.TryFindResource("AutomationsAutomation");
            string programForExecution = Assembly.GetExecutingAssembly().Location;

            switch (automation)
            {
                case Automation.Automatic:
                    AbTaskScheduler.RunAppHelper.AtUserLogon(AbstractApplication.Information, taskName, taskDescription, programForExecution, AbstractApplication.SilentParameter);
                    break;
                case Automation.Daily:
                    AbTaskScheduler.RunAppHelper.Daily(AbstractApplication.Information, taskName, taskDescription, programForExecution, MainViewModel.Instance.Settings.SyncTime, AbstractApplication.SilentParameter, 1);
                    break;
                case Automation.Weekly:
                    AbTaskScheduler.RunAppHelper.Weekly(AbstractApplication.Information, taskName, taskDescription, programForExecution, MainViewModel.Instance.Settings.SyncTime, AbstractApplication.SilentParameter, MainViewModel.Instance.Settings.SyncDay);
                    break;

                default:
                    DeleteWindowsTaskService();
                    break;
            }
        }

        private void CheckShutdown()
        {
        }

        /// <summary>
        /// Expects CurrentJob to be set. The null checks come first so that the FolderId reads
        /// after them are safe. Identical ids such as "A" and "A" fail, and two null ids fail at
        /// the equality test before the blank checks run.
        /// </summary>
        public bool IsDeviceStepValid()
        {
            if (CurrentJob.LeftLocation == null)
                return false;

            if (CurrentJob.RightLocation == null)
                return false;

            if (CurrentJob.LeftLocation.FolderId == CurrentJob.RightLocation.FolderId)
                return false;

            if (String.IsNullOrWhiteSpace(CurrentJob.LeftLocation.FolderId))
                return false;

            if (String.IsNullOrWhiteSpace(CurrentJob.RightLocation.FolderId))
                return false;

            return true;
        }

        /// <summary>
        /// Looks for the file in LocalApplicationData under CompanyName\AppName. A missing folder,
        /// a missing file or a read error leaves the collection null, so an empty collection is
        /// used; the method returns true in every case.
        /// </summary>
        public bool FetchModel()
        {
            StreamReader reader = null;
            ObservableCollection<SyncJobVo> observableCollection = null;
            try
            {
                FilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AbstractApplication.Information.CompanyName, AbstractApplication.Information.AppName);

                if (Directory.Exists(FilePath))
                {
                    reader = new StreamReader(System.IO.Path.Combine(FilePath, XmlFileName));
                    var serializer = new XmlSerializer(typeof(ObservableCollection<SyncJobVo>));

                    observableCollection = serializer.Deserialize(reader) as ObservableCollection<SyncJobVo>;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader?.Dispose();
            }
            
            // The timer is created disabled, with a 2500 ms period. The HasRecurringJobs setter
            // enables it, so it must exist before CheckAutomation runs below.
            _automatedSyncTimer = new Timer(2500);
            _automatedSyncTimer.Elapsed += AutomatedSyncTimerElapsed;

            SyncJobs = (observableCollection ?? new ObservableCollection<SyncJobVo>());
            // Subscribing after the assignment means loaded jobs raise no add events, so the loop
            // below attaches their handlers directly.
            SyncJobs.CollectionChanged += SyncJobsOnCollectionChanged;

            
            foreach (var job in SyncJobs)
            {
                job.PropertyChanged += JobOnPropertyChanged;
            }
            CheckAutomation();

            // The next id is the highest loaded Id plus one: ids 3, 7 and 5 give 8, and an empty
            // list gives 1.
            _nextSyncJobId = SyncJobs.Aggregate((ulong)0, (current, job) => job.Id > current ? job.Id : current) + 1;

            // Removing the handler before adding it prevents a double subscription if FetchModel
            // runs again.
            MainViewModel.Instance.Settings.PropertyChanged -= SettingsOnPropertyChanged;
            MainViewModel.Instance.Settings.PropertyChanged += SettingsOnPropertyChanged;

            // Must run after the jobs are loaded, since it walks SyncJobs.
            ConnectLocations();


            return true;
        }

        /// <summary>
        /// Replaces each job's deserialized Left and Right locations with the live LocationVo that
        /// has the same FolderId. The jobs then share DeviceVo and IsConnected, which XmlIgnore
        /// kept out of the file.
        /// </summary>
        private void ConnectLocations()
        {
            foreach (var location in MainViewModel.Instance.LocationModel.AllLocations)
            {
                foreach (var syncJobVo in SyncJobs)
                {
                    if(location.FolderId == syncJobVo.LeftLocation.FolderId)
                        syncJobVo.LeftLocation = location;

                    if (location.FolderId == syncJobVo.RightLocation.FolderId)
                        syncJobVo.RightLocation = location;
                }
            }
        }

        /// <summary>
        /// Runs only for SyncTime or SyncDay and recreates the task even though the level is
        /// unchanged, because the time and day are baked into the task. With None there is no task
        /// to update.
        /// </summary>
        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != nameof(Settings.SyncTime) &&
                propertyChangedEventArgs.PropertyName != nameof(Settings.SyncDay))
            {
                return;
            }

            var automation = GetHighestAutomation();

            if (automation != Automation.None)
            {
                CreateWindowsTask(automation);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; each tick builds a new
        /// command and runs it only if CanExecute allows.
        /// </summary>
        private void AutomatedSyncTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var cmd = new StartAutomatedSyncJobsCommand();
            if (cmd.CanExecute(SyncJobs))
                cmd.Execute(SyncJobs);
        }

        /// <summary>
        /// Creates the folder if needed and overwrites the file rather than appending. Any
        /// exception makes the method return false, and the writer is disposed in every case.
        /// </summary>
        public bool StoreModel()
        {
            StreamWriter streamWriter = null;
            try
            {
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }

                 streamWriter= new StreamWriter(System.IO.Path.Combine(FilePath, XmlFileName), false);
                var serializer = new XmlSerializer(typeof(ObservableCollection<SyncJobVo>));
                serializer.Serialize(streamWriter, SyncJobs);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                streamWriter?.Dispose();
            }
            return true;
        }

        public ObservableCollection<SyncJobVo> SyncJobs {
            get { return _syncJobs; }
            private set
            {
                if (Equals(value, _syncJobs)) return;
                _syncJobs = value;
                OnPropertyChanged();
            }
        }

        public SyncJobVo CurrentJob {
            get { return _currentJob; }
            set
            {
                if (Equals(value, _currentJob)) return;
                _currentJob = value;
                OnPropertyChanged();
            }
        }

        
        /// <summary>
        /// Only JobOnPropertyChanged sets this, from the jobs' own IsSyncing values.
        /// </summary>
        public bool IsSyncing {
            get { return _isSyncing; }
            private set
            {
                if (value.Equals(_isSyncing)) return;
                _isSyncing = value;
                OnPropertyChanged();
                CheckShutdown();
            }
        }

        public bool HasRecurringJobs {
            get { return _hasRecurringJobs; }
            private set
            {
                if (value.Equals(_hasRecurringJobs)) return;
                // The chained assignment updates the field and the timer's Enabled flag together.
                _automatedSyncTimer.Enabled = _hasRecurringJobs = value;
                OnPropertyChanged();
            }
        }

        public bool HasAutomatedJobs {
            get { return _hasAutomatedJobs; }
            private set
            {
                if (value.Equals(_hasAutomatedJobs)) return;
                _hasAutomatedJobs = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The job is not added to SyncJobs here; the caller decides whether to add it.
        /// Post-increment gives each call a new consecutive Id.
        /// </summary>
        public SyncJobVo CreateNewJob()
        {
            return new SyncJobVo()
            {
                IsNew = true,
                Id = _nextSyncJobId++
            };
        }


        /// <summary>
        /// Static so that both the instance task creation and the static DeleteWindowsTaskService
        /// use the same task name.
        /// </summary>
        private static readonly string WindowsTaskName = "SyncManager";
    }
}
