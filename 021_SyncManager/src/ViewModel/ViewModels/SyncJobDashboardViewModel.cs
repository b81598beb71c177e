/*
 * Holds the list of sync jobs shown in the dashboard, changes it through commands and hub
 * messages, and runs jobs through the sync engine. Changes to a job are written with _dbService
 * and then announced, and messages from other views are applied on the dispatcher thread through
 * OnGuiThread. A run goes from StartSyncJob, which records the start time in _lastRuns and the
 * job's cancellation source in _runningJobs, to RunSyncJob on a pool thread. There, the engine
 * events update the job's status and log, and the end of the run removes the job from
 * _runningJobs, saves the log and sets the final status. The polling timer does nothing until
 * StartPolling is called; after that it calls StartDueSyncJobs on the dispatcher every 5 seconds.
 * Both dictionaries are read and written from the GUI and the worker threads, which is why they
 * are concurrent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using AlbeLix.Commands;
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using MinoDor;
using SyncManager.Database;
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using SyncManager.Global.Model;
using SyncManager.Helper;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Navigation;
using SyncManager.Messages.Operations;
using SyncManager.ViewModel.Base;
using SyncManager.ViewModel.Commands;
using TalnoRex;
using TalnoRex.Events;
using TalnoRex.Synchronisation;
using SyncStatus = SyncManager.Global.Enums.SyncStatus;
using SyncDirection = SyncManager.Global.Enums.SyncDirection;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// The sync job dashboard: the stored jobs, their commands and their runs. A run hands the job
    /// to TalnoRex's SyncEngine as a SyncObject; the engine's events fill the job's log, which is
    /// saved when the run ends. Permanent jobs (IsOnDemand false) run again every
    /// PollingDurationInSeconds.
    /// </summary>
    public class SyncJobDashboardViewModel : SyncManagerBaseViewModel, ISyncJobDashboardViewModel
    {
        /// <summary>
        /// Page size for loading older log items; dividing the shown count by it gives the next
        /// page index in ShowMoreLogItems.
        /// </summary>
        private const int LogItemsPerPage = 25;

        private readonly IDbService _dbService;
        private readonly Dispatcher _dispatcher;
        private readonly ErrorHelper _errorHelper = new ErrorHelper();
        /// <summary>
        /// Holds one entry per job from the TryAdd in StartSyncJob until RunSyncJob removes it
        /// after the engine returns. IsRunning checks only this, and the Stop commands cancel
        /// through the stored source.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _runningJobs = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// Holds the start attempt time of each job, which StartDueSyncJobs compares with the job's
        /// polling duration. Removing an entry, or clearing the dictionary, makes the job due at
        /// the next tick.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DateTime> _lastRuns = new ConcurrentDictionary<Guid, DateTime>();
        /// <summary>
        /// Created stopped, because both its due time and period are Timeout.Infinite, and started
        /// by StartPolling.
        /// </summary>
        private readonly Timer _pollingTimer;
        private readonly SuspendHelper _suspendHelper = new SuspendHelper();
        private ObservableCollection<SyncJob> _syncJobs;
        private SyncJob _selectedSyncJob;
        private bool _hasSyncJob;
        private bool _isSyncJobTitleReadonly = true;
        private string _syncStatusDescription;

        #region Properties

        public ObservableCollection<SyncJob> SyncJobs
        {
            get => _syncJobs;
            set => SetProperty(ref _syncJobs, value);
        }

        public SyncJob SelectedSyncJob
        {
            get => _selectedSyncJob;
            set
            {
                // Only a real change of selection resets title editing and refreshes the commands,
                // since Start and Stop depend on the run state of the selected job.
                if (SetProperty(ref _selectedSyncJob, value))
                {
                    IsSyncJobTitleReadonly = true;
                    RaiseCanExecuteChanged();
                }
            }
        }

        public bool HasSyncJob
        {
            get => _hasSyncJob;
            set => SetProperty(ref _hasSyncJob, value);
        }

        public bool IsSyncJobTitleReadonly
        {
            get => _isSyncJobTitleReadonly;
            set => SetProperty(ref _isSyncJobTitleReadonly, value);
        }

        public string SyncStatusDescription
        {
            get => _syncStatusDescription;
            set => SetProperty(ref _syncStatusDescription, value);
        }

        public ICommand CreateSyncJobCommand { get; set; }
        public ICommand DeleteSyncJobCommand { get; set; }
        public DelegateCommand StartSyncJobCommand { get; set; }
        public DelegateCommand StopSyncJobCommand { get; set; }
        public ICommand EditLeftSourceCommand { get; set; }
        public ICommand EditRightSourceCommand { get; set; }
        public ICommand ChangeIsSyncJobTitleReadonlyCommand { get; set; }
        public ICommand SaveSyncJobTitlecommand { get; set; }
        public ICommand SwitchAutoSyncCommand { get; set; }
        public DelegateCommand StartAllJobCommand { get; set; }
        public ICommand ShowMoreLogItemsCommand { get; set; }
        public ICommand ExportSyncJobProtocolCommand { get; set; }

        #endregion

        public SyncJobDashboardViewModel(ICytaLin log, IMessageHub messageHub, IDbService dbService, Dispatcher dispatcher) : base(log, messageHub)
        {
            _dbService = dbService;
            _dispatcher = dispatcher;
            // Falls back to an empty collection when the database returns null, so later code can
            // enumerate and count SyncJobs without null checks.
            SyncJobs = _dbService.GetSyncJobs() ?? new ObservableCollection<SyncJob>();
            // Permanent jobs are shown as Enabled, waiting for polling, from the start; on-demand
            // jobs keep the status they were loaded with.
            foreach (var job in SyncJobs.Where(j => !j.IsOnDemand)) job.SyncStatus = SyncStatus.Enabled;
            HasSyncJob = SyncJobs.Count > 0;
            // Runs before the commands are created, so its RaiseCanExecuteChanged call meets null
            // commands; that method uses null-conditional calls for this reason.
            SelectedSyncJob = SyncJobs.FirstOrDefault();

            CreateSyncJobCommand = new RelayCommand(o => Publish(new ShowSyncJobCreationViewMessage()));
            DeleteSyncJobCommand = new RelayCommand(o => DeleteSyncJob(SelectedSyncJob), o => SelectedSyncJob != null);
            // Start and Stop are DelegateCommands so RaiseCanExecuteChanged can refresh them
            // directly when the run state changes; IsRunning makes exactly one of them available
            // for a selected job.
            StartSyncJobCommand = new DelegateCommand(o => StartSyncJob(SelectedSyncJob, true), o => SelectedSyncJob != null && !IsRunning(SelectedSyncJob));
            StopSyncJobCommand = new DelegateCommand(o => StopSyncJob(SelectedSyncJob), o => SelectedSyncJob != null && IsRunning(SelectedSyncJob));
            // StartSyncJob skips jobs that are running or whose folders are missing, so this
            // starts only the remaining jobs, each marked as a manual run.
            StartAllJobCommand = new DelegateCommand(o => { foreach (var job in SyncJobs.ToList()) StartSyncJob(job, true); }, o => SyncJobs.Count > 0);
            EditLeftSourceCommand = new RelayCommand(o => EditSource(SelectedSyncJob, true), o => SelectedSyncJob != null && !IsRunning(SelectedSyncJob));
            EditRightSourceCommand = new RelayCommand(o => EditSource(SelectedSyncJob, false), o => SelectedSyncJob != null && !IsRunning(SelectedSyncJob));
            ChangeIsSyncJobTitleReadonlyCommand = new RelayCommand(o => IsSyncJobTitleReadonly = !IsSyncJobTitleReadonly);
            SaveSyncJobTitlecommand = new RelayCommand(o => SaveSyncJobTitle(SelectedSyncJob));
            SwitchAutoSyncCommand = new RelayCommand(o => SwitchAutoSync(SelectedSyncJob), o => SelectedSyncJob != null);
            // Blocked while a run is going, because a run clears the log items and inserts new
            // ones at the top.
            ShowMoreLogItemsCommand = new RelayCommand(o => ShowMoreLogItems(SelectedSyncJob), o => SelectedSyncJob != null && !IsRunning(SelectedSyncJob));
            ExportSyncJobProtocolCommand = new RelayCommand(o => ExportSyncJobProtocol(SelectedSyncJob), o => SelectedSyncJob != null);

            SubscribeToMessages();
            // Checks every 5 seconds which permanent jobs are due, once StartPolling has been called.
            _pollingTimer = new Timer(o => _dispatcher.BeginInvoke(new Action(StartDueSyncJobs)), null, Timeout.Infinite, Timeout.Infinite);
            // Runs are stopped when Windows goes to sleep; permanent jobs run again on resume.
            SuspendHelper.WindowsSuspends += (s, e) => { foreach (var cancellation in _runningJobs.Values) cancellation.Cancel(); };
            // Clearing the start times means TryGetValue finds nothing in StartDueSyncJobs, so
            // each idle permanent job starts at the first tick after resume.
            SuspendHelper.WindowsResumes += (s, e) => _lastRuns.Clear();
            // The main window has its handle once the start-up work is done.
            _dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => _suspendHelper.Init(System.Windows.Application.Current?.MainWindow)));
        }

        /// <summary>
        /// Lets permanent jobs run; the app calls it once the trial check has passed.
        /// </summary>
        public void StartPolling() => _pollingTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

        /// <summary>
        /// Handlers that touch SyncJobs or job state go through OnGuiThread, because messages may
        /// be published from pool threads. The stop handlers only cancel tokens and run on the
        /// publisher's thread.
        /// </summary>
        private void SubscribeToMessages()
        {
            Subscribe<INotifyNewSyncJobMessage>(msg => OnGuiThread(() => AddSyncJob(msg.SyncJob)));
            Subscribe<INotifyUpdatedSyncJobMessage>(msg => OnGuiThread(() => UpdateSyncJob(msg.SyncJob)));
            Subscribe<INotifyDeletedSyncJobMessage>(msg => OnGuiThread(() => RemoveSyncJob(msg.SyncJobId)));
            // A message without a job gives a null id, FindSyncJob then returns null, and
            // StopSyncJob ignores null.
            Subscribe<IStopSyncJobMessage>(msg => StopSyncJob(FindSyncJob(msg.SyncJob?.Id)));
            Subscribe<IStopAllSyncJobsMessage>(msg =>
            {
                // The timer is stopped before the runs are cancelled, so no new permanent run
                // starts afterwards; it stays stopped until StartPolling is called again.
                _pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                foreach (var cancellation in _runningJobs.Values) cancellation.Cancel();
            });
            Subscribe<IUsbDeviceAddedMessage>(msg => OnGuiThread(() => UsbDeviceChanged(msg.Partitions, true)));
            Subscribe<IUsbDeviceRemovedMessage>(msg => OnGuiThread(() => UsbDeviceChanged(msg.Partitions, false)));
            Subscribe<IShowSyncJobErrorMessage>(msg => OnGuiThread(() => ShowSyncJobError(msg)));
            Subscribe<IHandleSyncErrorMessage>(msg => OnGuiThread(() => HandleUnknownError(msg.SyncJob)));
            Subscribe<ICheckAnySyncRunningMessage>(msg => OnGuiThread(() =>
            {
                RaiseCanExecuteChanged();
                // Reports whether any job is still registered as running and whether any shown job
                // is in the Error state.
                Publish(new NotifyAnySyncRunningMessage(!_runningJobs.IsEmpty, SyncJobs.Any(j => j.SyncStatus == SyncStatus.Error)));
            }));
            Subscribe<IUpdateSyncStatusDescription>(msg => SyncStatusDescription = msg.Description);
        }

        #region Job list

        private SyncJob FindSyncJob(Guid? id)
        {
            // Compares each Guid with the nullable id, so a null id matches no job.
            return SyncJobs.FirstOrDefault(j => j.Id == id);
        }

        private void AddSyncJob(SyncJob syncJob)
        {
            // A job whose Id is already listed is ignored, so a repeated message adds no second
            // entry.
            if (FindSyncJob(syncJob.Id) != null) return;
            if (!syncJob.IsOnDemand) syncJob.SyncStatus = SyncStatus.Enabled;
            SyncJobs.Add(syncJob);
            HasSyncJob = true;
            SelectedSyncJob = syncJob;
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// An update may carry another instance of the job (read from the database); its settings
        /// are copied to the shown job, which keeps its run state and log.
        /// </summary>
        private void UpdateSyncJob(SyncJob syncJob)
        {
            var shown = FindSyncJob(syncJob.Id);
            // A message carrying the shown instance itself needs no copy. Only the settings below
            // are copied; the folder pair and the direction of the shown job are left as they are.
            if (shown == null || ReferenceEquals(shown, syncJob)) return;
            shown.Title = syncJob.Title;
            shown.IgnoreHiddenFiles = syncJob.IgnoreHiddenFiles;
            shown.IgnoreSystemFiles = syncJob.IgnoreSystemFiles;
            shown.DeleteToRecycleBin = syncJob.DeleteToRecycleBin;
            shown.StopJobOnError = syncJob.StopJobOnError;
            shown.PollingDurationInSeconds = syncJob.PollingDurationInSeconds;
            shown.IsOnDemand = syncJob.IsOnDemand;
        }

        private void RemoveSyncJob(Guid id)
        {
            var syncJob = FindSyncJob(id);
            if (syncJob == null) return;
            SyncJobs.Remove(syncJob);
            HasSyncJob = SyncJobs.Count > 0;
            // The selection moves to the first remaining job, or to null, only when the removed
            // job was the selected one.
            if (SelectedSyncJob == syncJob) SelectedSyncJob = SyncJobs.FirstOrDefault();
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The order is: request cancellation of a run, delete the job from the database, drop the
        /// engine history of its current folder pair, remove it from the list, and announce the
        /// deletion.
        /// </summary>
        private void DeleteSyncJob(SyncJob syncJob)
        {
            if (syncJob == null) return;
            StopSyncJob(syncJob);
            _dbService.DeleteSyncJob(syncJob);
            DeprecateEngineJob(syncJob, syncJob.SyncSourceConnection.LeftSyncSource.Location, syncJob.SyncSourceConnection.RightSyncSource.Location);
            RemoveSyncJob(syncJob.Id);
            Publish(new NotifyDeletedSyncJobMessage(syncJob.Id));
        }

        private void SaveSyncJobTitle(SyncJob syncJob)
        {
            IsSyncJobTitleReadonly = true;
            // Title editing ends even for a blank title, but a blank or whitespace title is not
            // written to the database.
            if (syncJob == null || string.IsNullOrWhiteSpace(syncJob.Title)) return;
            SaveAndNotify(syncJob);
        }

        private void SwitchAutoSync(SyncJob syncJob)
        {
            if (syncJob == null) return;
            syncJob.IsOnDemand = !syncJob.IsOnDemand;
            // A running job keeps its run status here; the end of the run later picks Done or
            // Enabled from the new IsOnDemand value.
            if (!IsRunning(syncJob))
                syncJob.SyncStatus = syncJob.IsOnDemand ? SyncStatus.None : SyncStatus.Enabled;
            // A job switched to permanent is due at once.
            _lastRuns.TryRemove(syncJob.Id, out _);
            SaveAndNotify(syncJob);
        }

        /// <summary>
        /// The picked folder is accepted only if it exists. Trailing backslashes are removed, so
        /// "D:\Data\" becomes "D:\Data", and choosing the current folder again, ignoring case,
        /// changes nothing.
        /// </summary>
        private async void EditSource(SyncJob syncJob, bool left)
        {
            if (syncJob == null) return;
            var connection = syncJob.SyncSourceConnection;
            var source = left ? connection.LeftSyncSource : connection.RightSyncSource;
            var other = left ? connection.RightSyncSource : connection.LeftSyncSource;
            var folder = FolderPickerHelper.OpenFolderDialog(source.Location);
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return;
            folder = folder.TrimEnd('\\');
            if (folder.Equals(source.Location, StringComparison.OrdinalIgnoreCase)) return;

            // A folder that SourceValidationHelper.IsSubDirectory reports against the other side
            // is refused with a message whose two actions do nothing.
            if (SourceValidationHelper.IsSubDirectory(other, folder))
            {
                _messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(DialogType.Dialog_Message_Accept_Cancel,
                    (string)System.Windows.Application.Current.FindResource("SyncManager.Message.Error.IdenticalFolders.Title"),
                    (string)System.Windows.Application.Current.FindResource("SyncManager.Message.Error.SubFolders"), () => { }, () => { }));
                return;
            }

            // The old pair is kept because the validators read the new location from the job
            // itself, and the engine history to drop belongs to the old pair.
            var oldLeft = connection.LeftSyncSource.Location;
            var oldRight = connection.RightSyncSource.Location;
            var oldLocation = source.Location;
            source.Location = folder;
            var valid = left
                ? await SourceValidationHelper.IsLeftSourceChangeValidAsync(_messageHub, _log, syncJob, SyncJobs.ToList())
                : await SourceValidationHelper.IsRightSourceChangeValidAsync(_messageHub, _log, syncJob, SyncJobs.ToList());
            // A refused change restores the old location, so the job is left as it was.
            if (!valid)
            {
                source.Location = oldLocation;
                return;
            }

            // The drive data of the new folder replaces the old, so USB matching by volume serial
            // number and the NAS flags of later runs follow the new folder.
            var found = SyncSourceHelper.GetSyncSource(folder, _log);
            source.DriveType = found.DriveType;
            source.DriveLetter = found.DriveLetter;
            source.VolumeSerialNumber = found.VolumeSerialNumber;
            source.IsAvailable = true;
            // The engine's history belongs to the old folder pair.
            DeprecateEngineJob(syncJob, oldLeft, oldRight);
            ResetSyncJobError(syncJob);
            SaveAndNotify(syncJob);
        }

        /// <summary>
        /// Called by the direction control after it has set the new direction on the selected job.
        /// A refused change puts the former direction back.
        /// </summary>
        public async void UpdateSelectedSyncJobDirectionAsync(SyncDirection fromDirection, SyncDirection toDirection)
        {
            var syncJob = SelectedSyncJob;
            // Nothing happens when there is no selection or the direction did not change.
            if (syncJob == null || fromDirection == toDirection) return;
            if (await SourceValidationHelper.IsSyncDirectionChangeValidAsync(_messageHub, _log, syncJob, SyncJobs.ToList(), toDirection))
            {
                syncJob.SyncSourceConnection.SyncDirection = toDirection;
                // The engine history is dropped because it was built for the old direction of the
                // same folder pair.
                DeprecateEngineJob(syncJob, syncJob.SyncSourceConnection.LeftSyncSource.Location, syncJob.SyncSourceConnection.RightSyncSource.Location);
                SaveAndNotify(syncJob);
            }
            else
            {
                // The direction control has already set toDirection on the job, so a refused
                // change must write fromDirection back.
                syncJob.SyncSourceConnection.SyncDirection = fromDirection;
            }
        }

        private void SaveAndNotify(SyncJob syncJob)
        {
            // Stored first and then announced; UpdateSyncJob on this view model skips the
            // announcement, since it carries the shown instance.
            _dbService.UpdateSyncJob(syncJob);
            Publish(new NotifyUpdatedSyncJobMessage(syncJob));
        }

        private void ShowMoreLogItems(SyncJob syncJob)
        {
            // The shown items are the newest ones; the next page follows them.
            var items = _dbService.GetLogItems(syncJob.SyncLog, LogItemsPerPage, syncJob.SyncLog.LogItems.Count / LogItemsPerPage);
            if (items == null) return;
            // Items already shown are filtered by Id, so a page fetched again, such as page 1 for
            // 40 shown items, adds only the missing ones at the bottom.
            foreach (var item in items.Where(i => syncJob.SyncLog.LogItems.All(shown => shown.Id != i.Id)))
                syncJob.SyncLog.LogItems.Add(item);
        }

        /// <summary>
        /// Writes the job's log to a text file in the temp folder and opens it.
        /// </summary>
        private void ExportSyncJobProtocol(SyncJob syncJob)
        {
            var file = FileExportHelper.CreateSyncJobProtocol(syncJob.Id, syncJob.Title, syncJob.SyncLog, Path.GetTempPath(), _log);
            // Nothing is opened when the helper returns no path or the file was not written.
            if (file == null || !File.Exists(file)) return;
            try
            {
                Process.Start(file);
            }
            catch (Exception ex)
            {
                // A failure to open the file is only logged; the exported file stays in the temp
                // folder.
                _log.Error("Opening the protocol failed.", ex);
            }
        }

        #endregion

        #region Runs

        private bool IsRunning(SyncJob syncJob)
        {
            // A job counts as running from the TryAdd in StartSyncJob until RunSyncJob removes it,
            // including the time after a stop request while the engine winds down.
            return syncJob != null && _runningJobs.ContainsKey(syncJob.Id);
        }

        private void StartDueSyncJobs()
        {
            foreach (var syncJob in SyncJobs.Where(j => !j.IsOnDemand && !IsRunning(j)).ToList())
            {
                // A job is due when it has no start time or its own polling duration has passed.
                // With 60 seconds and a start 58 seconds ago it waits, and it starts at the tick 5
                // seconds later, 63 seconds after the last start.
                if (!_lastRuns.TryGetValue(syncJob.Id, out var lastRun) || DateTime.Now - lastRun >= TimeSpan.FromSeconds(syncJob.PollingDurationInSeconds))
                    StartSyncJob(syncJob, false);
            }
        }

        private void StartSyncJob(SyncJob syncJob, bool triggeredManually)
        {
            if (syncJob == null || IsRunning(syncJob)) return;
            // The time is recorded before the folder check, so a job with missing folders is
            // retried after its polling duration, not on every 5-second tick.
            _lastRuns[syncJob.Id] = DateTime.Now;
            if (!AreSourcesAvailable(syncJob)) return;

            var cancellation = new CancellationTokenSource();
            // TryAdd fails if the Id is already registered, so a second start slipping past the
            // IsRunning check starts no second run.
            if (!_runningJobs.TryAdd(syncJob.Id, cancellation)) return;
            ResetSyncJobError(syncJob);
            syncJob.TriggeredManually = triggeredManually;
            syncJob.SyncLog.HasError = false;
            // The shown log is emptied so it holds only this run's items; older ones can be loaded
            // again through ShowMoreLogItems.
            syncJob.SyncLog.LogItems.Clear();
            syncJob.SyncLog.CurrentSyncItemCount = 0;
            syncJob.SyncLog.TotalSyncItemCount = 0;
            syncJob.SyncStatus = SyncStatus.Start;
            // Announces the job as running, so listeners can update their running state and
            // commands.
            Publish(new CheckAnySyncRunningMessage(syncJob, true));

            var configurationPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation);
            // Creating the SyncObject and running the engine happen on a pool thread, so the
            // engine events below are raised off the GUI thread.
            Task.Run(() => RunSyncJob(syncJob, CreateSyncObject(syncJob, cancellation.Token, configurationPath)));
        }

        private void StopSyncJob(SyncJob syncJob)
        {
            // Only requests cancellation; the entry stays in _runningJobs until the engine returns
            // and RunSyncJob removes it.
            if (syncJob != null && _runningJobs.TryGetValue(syncJob.Id, out var cancellation))
                cancellation.Cancel();
        }

        /// <summary>
        /// The engine's view of a job: the left folder is the base, the right one the target, and
        /// "stop job on error" is the opposite of the engine's IgnoreErrors. The engine keeps its
        /// history of the folder pair in configurationPath.
        /// </summary>
        public static SyncObject CreateSyncObject(SyncJob syncJob, CancellationToken cancelToken, string configurationPath)
        {
            var connection = syncJob.SyncSourceConnection;
            // Any direction other than the three known values maps to NOT_SET, and network drives
            // set the NAS flags. The configuration path ends in exactly one separator, so both
            // "C:\Cfg" and "C:\Cfg\" become "C:\Cfg\".
            return new SyncObject
            {
                BaseFolder = connection.LeftSyncSource.Location,
                TargetFolder = connection.RightSyncSource.Location,
                Direction = connection.SyncDirection == SyncDirection.LeftToRight ? TalnoRex.Enums.SyncDirection.LEFTTORIGHT
                    : connection.SyncDirection == SyncDirection.RightToLeft ? TalnoRex.Enums.SyncDirection.RIGHTTOLEFT
                    : connection.SyncDirection == SyncDirection.Bidirectional ? TalnoRex.Enums.SyncDirection.BIDIRECTIONAL
                    : TalnoRex.Enums.SyncDirection.NOT_SET,
                CancelToken = cancelToken,
                IgnoreErrors = !syncJob.StopJobOnError,
                BaseFolderIsNAS = connection.LeftSyncSource.DriveType == DriveType.Network,
                TargetFolderIsNAS = connection.RightSyncSource.DriveType == DriveType.Network,
                IgnoreReparsePoints = syncJob.IgnoreReparsePoints,
                DeleteToRecycleBin = syncJob.DeleteToRecycleBin,
                IgnoreHiddenFiles = syncJob.IgnoreHiddenFiles,
                IgnoreSystemFiles = syncJob.IgnoreSystemFiles,
                ConfigurationPath = configurationPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar
            };
        }

        /// <summary>
        /// Runs on the pool thread started by StartSyncJob. Status and scan progress are set from
        /// the engine's thread, while log items go through OnGuiThread.
        /// </summary>
        private void RunSyncJob(SyncJob syncJob, SyncObject syncObject)
        {
            var engine = new SyncEngine(_log);
            engine.StatusOperation += e => OnStatus(syncJob, e.Status);
            engine.ScanStatusOperation += e => syncJob.ScanProgress = e.ScannedFiles;
            engine.OnFileOperation += e => OnFileOperation(syncJob, e);
            engine.OnFileError += e => AddErrorItem(syncJob, e.BaseFile?.FullName, e.TargetFile?.FullName, e.Error);
            engine.OnDirectoryError += e => AddErrorItem(syncJob, e.BaseDirectory?.FullName, e.TargetDirectory?.FullName, e.Error);
            engine.UnexpectedError += (message, exception) => _log.Error(message, exception);
            var failed = false;
            try
            {
                // The configuration folder must exist before the engine database is set up in it,
                // and that setup happens before the sync; CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(syncObject.ConfigurationPath);
                engine.InitDatabase(syncObject);
                engine.SyncFolders(syncObject);
            }
            catch (Exception ex)
            {
                // The exception is logged and turned into a failed run, so it does not escape the
                // task and the cleanup below still runs.
                _log.Error($"Sync job '{syncJob.Title}' failed.", ex);
                failed = true;
            }

            // The job stops counting as running before the log is saved and the final status is
            // set; the removed source tells whether a stop was requested.
            _runningJobs.TryRemove(syncJob.Id, out var cancellation);
            try
            {
                _dbService.AddOrUpdateSyncLog(syncJob);
            }
            catch (Exception ex)
            {
                // A failed save of the log is logged only and does not change the outcome of the
                // run.
                _log.Error("Saving the sync log failed.", ex);
            }

            OnGuiThread(() =>
            {
                // A stop request wins even if files failed. Otherwise, a failure or an error event
                // publishes HandleUnknownErrorMessage. A status already set to Error during the
                // run is kept, and a clean run ends as Done for on-demand jobs and Enabled for
                // permanent ones.
                if (cancellation != null && cancellation.IsCancellationRequested)
                    syncJob.SyncStatus = SyncStatus.Cancelled;
                // Files that failed make the run end as the job's error.
                else if (failed || syncJob.SyncLog.HasError)
                    Publish(new HandleUnknownErrorMessage(syncJob));
                else if (syncJob.SyncStatus != SyncStatus.Error)
                    syncJob.SyncStatus = syncJob.IsOnDemand ? SyncStatus.Done : SyncStatus.Enabled;
                Publish(new CheckAnySyncRunningMessage(syncJob, false));
                // The end message depends on how the run was started: manual for commands,
                // automatic for polling.
                if (syncJob.TriggeredManually)
                    Publish(new NotifyManualSyncJobEndedMessage(syncJob));
                else
                    Publish(new NotifyAutoSyncJobEndedMessage(syncJob));
            });
        }

        private void OnStatus(SyncJob syncJob, TalnoRex.Enums.SyncStatus status)
        {
            // The four scan statuses show as Scan and START and ONGOING as Ongoing. ERROR only
            // flags the log, and the run's end turns that flag into the job's error; any other
            // status changes nothing.
            switch (status)
            {
                case TalnoRex.Enums.SyncStatus.STARTDBSCAN:
                case TalnoRex.Enums.SyncStatus.STARTSCAN:
                case TalnoRex.Enums.SyncStatus.SCANONGOING:
                case TalnoRex.Enums.SyncStatus.DBSCANONGOING:
                    syncJob.SyncStatus = SyncStatus.Scan;
                    break;
                case TalnoRex.Enums.SyncStatus.START:
                case TalnoRex.Enums.SyncStatus.ONGOING:
                    syncJob.SyncStatus = SyncStatus.Ongoing;
                    break;
                case TalnoRex.Enums.SyncStatus.ERROR:
                    syncJob.SyncLog.HasError = true;
                    break;
            }
        }

        private void OnFileOperation(SyncJob syncJob, TalnoRexFileOperationEvent e)
        {
            // The counters update on every event, but only finished copies, renames and deletes
            // become log items.
            syncJob.SyncLog.TotalSyncItemCount = e.Total;
            syncJob.SyncLog.CurrentSyncItemCount = e.Counter;
            SyncAction action;
            switch (e.Status)
            {
                case TalnoRex.Enums.FileOrDirectoryStatus.COPY_END:
                case TalnoRex.Enums.FileOrDirectoryStatus.RENAME_END:
                    // The side is taken from the path prefix: with the left folder "D:\A", a copy
                    // ending at "D:\A\x.txt" is an overwrite in the left source; any other or null
                    // path counts as the right source.
                    action = IsInLeftSource(syncJob, e.TargetFile?.FullName) ? SyncAction.OverwriteInLeftSource : SyncAction.OverwriteInRightSource;
                    break;
                case TalnoRex.Enums.FileOrDirectoryStatus.DELETING_END:
                    action = IsInLeftSource(syncJob, e.BaseFile?.FullName) ? SyncAction.DeleteFromLeftSource : SyncAction.DeleteFromRightSource;
                    break;
                default:
                    return;
            }
            var item = new LogItem { FilePath = e.BaseFile?.FullName, TargetPath = e.TargetFile?.FullName, LastSync = DateTime.Now, SyncAction = action, SyncProgress = (int)e.Progress };
            // Inserted at index 0 so the newest item comes first; OnGuiThread waits for the
            // insert, so items stay in event order.
            OnGuiThread(() => syncJob.SyncLog.LogItems.Insert(0, item));
        }

        private void AddErrorItem(SyncJob syncJob, string filePath, string targetPath, TalnoRex.Enums.ErrorTypes error)
        {
            // Set at once on the engine thread, so the end of the run sees it even for errors
            // raised just before the engine returns.
            syncJob.SyncLog.HasError = true;
            OnGuiThread(() => syncJob.SyncLog.LogItems.Insert(0, new LogItem
            {
                FilePath = filePath ?? string.Empty,
                TargetPath = targetPath,
                LastSync = DateTime.Now,
                HasError = true,
                ErrorMessage = _errorHelper.GetItemErrorMessage(error)
            }));
        }

        private static bool IsInLeftSource(SyncJob syncJob, string path)
        {
            // A case-insensitive prefix match on the left location; a null path gives false.
            return path != null && path.StartsWith(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing folder is reported as the job's error (once while it lasts) instead of a run.
        /// </summary>
        private bool AreSourcesAvailable(SyncJob syncJob)
        {
            var connection = syncJob.SyncSourceConnection;
            var leftExists = Directory.Exists(connection.LeftSyncSource.Location);
            var rightExists = Directory.Exists(connection.RightSyncSource.Location);
            if (leftExists && rightExists) return true;

            // Both folders missing gives one message naming both paths; otherwise the message
            // names the missing side.
            var error = !leftExists && !rightExists
                ? _errorHelper.GetJobErrorMessage(SyncJobErrorTypes.SOURCE_AND_TARGET, new[] { connection.LeftSyncSource.Location, connection.RightSyncSource.Location })
                : !leftExists
                    ? _errorHelper.GetJobErrorMessageLeftSource(connection, syncJob.StopJobOnError)
                    : _errorHelper.GetJobErrorMessageRightSource(connection, syncJob.StopJobOnError);
            // Published only when the job is not yet in Error or shows another error type, so
            // repeated ticks with the same missing folder do not publish again.
            if (syncJob.SyncStatus != SyncStatus.Error || syncJob.SyncJobError?.JobErrorType != error.JobErrorType)
                Publish(new ShowSyncJobErrorMessage(syncJob.Id, error, error.JobErrorType, true));
            return false;
        }

        private void ShowSyncJobError(IShowSyncJobErrorMessage msg)
        {
            var syncJob = FindSyncJob(msg.SyncJobId);
            if (syncJob == null) return;
            // A message marked invalid clears the job's error instead of setting one.
            if (!msg.IsValid)
            {
                ResetSyncJobError(syncJob);
                return;
            }
            syncJob.SyncJobError = msg.ErrorMessage;
            syncJob.SyncStatus = SyncStatus.Error;
            // Reannounces the running state, so listeners see the job's error as well.
            Publish(new CheckAnySyncRunningMessage(syncJob, IsRunning(syncJob)));
        }

        private void HandleUnknownError(SyncJob syncJob)
        {
            // The shown instance with the same Id is preferred so the list reflects the error; the
            // message's own instance is used only when no shown job matches.
            syncJob = FindSyncJob(syncJob?.Id) ?? syncJob;
            if (syncJob == null) return;
            syncJob.SyncJobError = _errorHelper.GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[0], syncJob.StopJobOnError);
            syncJob.SyncStatus = SyncStatus.Error;
            Publish(new CheckAnySyncRunningMessage(syncJob, IsRunning(syncJob)));
        }

        private static void ResetSyncJobError(SyncJob syncJob)
        {
            syncJob.SyncJobError = null;
            // Only an Error status is reset, to None or Enabled by IsOnDemand; a run status such
            // as Ongoing is left untouched.
            if (syncJob.SyncStatus == SyncStatus.Error)
                syncJob.SyncStatus = syncJob.IsOnDemand ? SyncStatus.None : SyncStatus.Enabled;
        }

        /// <summary>
        /// A plugged-in drive brings back the jobs whose sources carry its volume serial number,
        /// under the drive letter it has now; a removed drive stops them and shows their error.
        /// </summary>
        private void UsbDeviceChanged(System.Collections.Generic.List<TalnoRex.Helpers.Usb.USBDevicePartition> partitions, bool added)
        {
            if (partitions == null) return;
            foreach (var syncJob in SyncJobs.ToList())
            {
                var connection = syncJob.SyncSourceConnection;
                foreach (var source in new[] { connection.LeftSyncSource, connection.RightSyncSource })
                {
                    // Partitions are matched by volume serial number; a source without a stored
                    // serial number matches no partition. Each side is checked on its own, so a
                    // job with both sides on one drive goes through twice.
                    var partition = partitions.FirstOrDefault(p => !string.IsNullOrEmpty(source.VolumeSerialNumber) && p.VolumeSerialNumber == source.VolumeSerialNumber);
                    if (partition == null) continue;
                    source.IsAvailable = added;
                    if (!added)
                    {
                        StopSyncJob(syncJob);
                        var error = source == connection.LeftSyncSource
                            ? _errorHelper.GetJobErrorMessageLeftSource(connection, syncJob.StopJobOnError)
                            : _errorHelper.GetJobErrorMessageRightSource(connection, syncJob.StopJobOnError);
                        Publish(new ShowSyncJobErrorMessage(syncJob.Id, error, error.JobErrorType, true));
                        continue;
                    }
                    // Only the first character is used, so "E:" gives "E".
                    var driveLetter = partition.DriveLetter?.Substring(0, 1);
                    if (!string.IsNullOrEmpty(driveLetter) && !driveLetter.Equals(source.DriveLetter, StringComparison.OrdinalIgnoreCase))
                    {
                        // The stored location keeps everything after its first character:
                        // "F:\Backup" on a drive now mounted as E becomes "E:\Backup", and the
                        // change is saved.
                        source.Location = driveLetter + source.Location.Substring(1);
                        source.DriveLetter = driveLetter;
                        SaveAndNotify(syncJob);
                    }
                    ResetSyncJobError(syncJob);
                    // Removing the start time makes a permanent job due at the next tick after the
                    // drive returns.
                    _lastRuns.TryRemove(syncJob.Id, out _);
                    Publish(new CheckAnySyncRunningMessage(syncJob, IsRunning(syncJob)));
                }
            }
        }

        /// <summary>
        /// Drops the engine's history of the folder pair, which no longer matches the job.
        /// </summary>
        private void DeprecateEngineJob(SyncJob syncJob, string left, string right)
        {
            try
            {
                // A failure here is only logged as a warning, and the caller goes on with its save
                // or delete.
                syncJob.DeprecateTalnorexSyncJob(AbstractApplication.AppInformation, left, right);
            }
            catch (Exception ex)
            {
                _log.Warn("Cannot remove the engine data of the sync job.", ex);
            }
        }

        #endregion

        private void RaiseCanExecuteChanged()
        {
            // The three DelegateCommands are refreshed directly and the other commands through
            // ViewHelper; the null checks cover the call made from the constructor before the
            // commands exist.
            StartSyncJobCommand?.RaiseCanExecuteChanged();
            StopSyncJobCommand?.RaiseCanExecuteChanged();
            StartAllJobCommand?.RaiseCanExecuteChanged();
            ViewHelper.InvalidateCommands();
        }

        private void OnGuiThread(Action action)
        {
            // Runs at once on the dispatcher thread. From other threads Invoke blocks the caller
            // until the action is done, so the engine thread waits while each log item is
            // inserted.
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }
    }
}
