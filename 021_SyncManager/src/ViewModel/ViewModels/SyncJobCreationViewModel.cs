/*
 * Runs a four-step wizard that builds a new sync job: a name, a first (left) folder, a second
 * (right) folder and a sync direction. Each step is reached by publishing a step message on the
 * message hub, and this class subscribes to those same messages, so SelectedView only changes when
 * the hub delivers them back. The job under construction lives in SyncJob and is checked against
 * ExistingSyncJobs, which is loaded from the database once and then kept current through the new,
 * updated and deleted job notifications. Saving fills in drive details, may ask the user to
 * confirm first, then announces the job, returns to the job overview, stores it and resets the
 * wizard for the next run.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCloud;
using AlbeLix.Commands;
using CytaLin.Commons.Interfaces;
using TalnoRex.Helpers;
using DrabeRex;
using Easy.MessageHub;
using SyncManager.Database;
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using SyncManager.Global.Model;
using SyncManager.Helper;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages;
using SyncManager.Messages.Navigation;
using SyncManager.Messages.Navigation.SyncJobCreation;
using SyncManager.Messages.Operations;
using SyncManager.ViewModel.Base;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// Command availability and step changes depend on SelectedView matching one of the four step
    /// messages' CreationSectionName values, so those names act as the step keys.
    /// </summary>
    public class SyncJobCreationViewModel : SyncManagerBaseViewModel, ISyncJobCreationViewModel
    {
        #region Private Fields

        /// <summary>
        /// Used to load ExistingSyncJobs in the constructor and to store the finished job in
        /// SaveSyncJob.
        /// </summary>
        private readonly IDbService _dbService;
        /// <summary>
        /// Holds the CreationSectionName of the current step; it is set through SetView when a step
        /// message arrives and through ResetSyncJobCreation.
        /// </summary>
        private string _selectedView;
        /// <summary>
        /// The job being edited by the wizard; InitializeSyncJob replaces it with a fresh one, so
        /// views must bind through this property rather than keep the old instance.
        /// </summary>
        private SyncJob _syncJob;
        /// <summary>
        /// Set as a side effect of CheckIfNameAlreadyExists, which lets the view show a
        /// duplicate-name hint while the Next command is disabled.
        /// </summary>
        private bool _isNameAlreadyAssigned;
        private bool _showDirectionOptions;
        /// <summary>
        /// These four message instances are created once and published again each time, and their
        /// CreationSectionName values are what SelectedView is compared against.
        /// </summary>
        private readonly ShowSetSyncJobNameMessage _setNameMessage;
        private readonly ShowSetFirstFolderMessage _setFirstFolderMessage;
        private readonly ShowSetSecondFolderMessage _setSecondFolderMessage;
        private readonly ShowSetSyncDirectionMessage _setSyncDirectionMessage;
        /// <summary>
        /// Supplies both the installed-provider checks and the provider root folders offered when
        /// picking a cloud location.
        /// </summary>
        private AbCloudManager _cloudManager;

        #endregion

        #region Public Data

        /// <summary>
        /// The cloud manager is queried on each read, and this class raises no change notification
        /// for these three properties, so bindings see only the value read when they were
        /// evaluated.
        /// </summary>
        public bool IsOneDriveAvailable => _cloudManager.IsInstalled(AbCloud.Models.Enums.CloudProvider.Onedrive);

        public bool IsGoogleDriveAvailable => _cloudManager.IsInstalled(AbCloud.Models.Enums.CloudProvider.GoogleDrive);

        public bool IsDropBoxDriveAvailable => _cloudManager.IsInstalled(AbCloud.Models.Enums.CloudProvider.Dropbox);

        /// <summary>
        /// Written by CheckIfNameAlreadyExists whenever the Next command re-evaluates its
        /// availability on the name step.
        /// </summary>
        public bool IsNameAlreadyAssigned
        {
            get => _isNameAlreadyAssigned;
            set => SetProperty(ref _isNameAlreadyAssigned, value);
        }

        public string SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        public SyncJob SyncJob
        {
            get => _syncJob;
            set => SetProperty(ref _syncJob, value);
        }

        public bool ShowDirectionOptions
        {
            get => _showDirectionOptions;
            set => SetProperty(ref _showDirectionOptions, value);
        }

        /// <summary>
        /// Filled from the database in the constructor, with an empty collection if the service
        /// returns null, and then updated in place by the job notification handlers.
        /// </summary>
        public ObservableCollection<SyncJob> ExistingSyncJobs { get; set; }

        private ICommand _nextViewCommand;

        public ICommand NextViewCommand
        {
            get => _nextViewCommand;
            set => SetProperty(ref _nextViewCommand, value);
        }

        public ICommand LastViewCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand SaveSyncJobCommand { get; set; }

        public ICommand SetLeftLocationCommand { get; set; }

        public ICommand SetRightLocationCommand { get; set; }

        public ICommand SetLeftLocationOneDriveCommand { get; set; }

        public ICommand SetLeftLocationGoogleDriveCommand { get; set; }

        public ICommand SetLeftLocationDropBoxCommand { get; set; }

        public ICommand SetRightLocationOneDriveCommand { get; set; }
        public ICommand SetRightLocationGoogleDriveCommand { get; set; }

        public ICommand SetRightLocationDropBoxCommand { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The order matters here: the step messages must exist before SelectedView reads the name
        /// step's key, and the job must exist before the commands are created, because their
        /// can-execute checks read SyncJob.
        /// </summary>
        public SyncJobCreationViewModel(ICytaLin logger, IMessageHub messageHub, IDbService dbService) : base(logger, messageHub)
        {
            _dbService = dbService;
            _cloudManager = new AbCloudManager(logger);
            // The null fallback keeps the later name and source checks from working against a
            // missing list.
            ExistingSyncJobs = _dbService.GetSyncJobs() ?? new ObservableCollection<SyncJob>();
            _setNameMessage = new ShowSetSyncJobNameMessage();
            _setFirstFolderMessage = new ShowSetFirstFolderMessage();
            _setSecondFolderMessage = new ShowSetSecondFolderMessage();
            _setSyncDirectionMessage = new ShowSetSyncDirectionMessage();
            InitializeSyncJob();
            SelectedView = _setNameMessage.CreationSectionName;
            ShowDirectionOptions = true;
            SubscribeToMessages();
            SetupCommands();
        }

        /// <summary>
        /// Next is available only when CheckUserInput accepts the current step, and Save only when
        /// CheckSyncJob accepts the whole job; the cloud commands fix the provider through the
        /// lambda and ignore the command parameter.
        /// </summary>
        private void SetupCommands()
        {
            NextViewCommand = new RelayCommand(SetNextView, CheckUserInput);
            LastViewCommand = new RelayCommand(SetLastView);
            CancelCommand = new RelayCommand(CancelSyncJobCreation);
            SaveSyncJobCommand = new RelayCommand(SaveSyncJob, CheckSyncJob);
            SetLeftLocationCommand = new RelayCommand(SetLeftLocation);
            SetRightLocationCommand = new RelayCommand(SetRightLocation);
            SetLeftLocationDropBoxCommand = new RelayCommand(param => SetLeftLocation(SyncSourceType.DropBox));
            SetLeftLocationGoogleDriveCommand = new RelayCommand(param => SetLeftLocation(SyncSourceType.GoogleDrive));
            SetLeftLocationOneDriveCommand = new RelayCommand(param => SetLeftLocation(SyncSourceType.OneDrive));
            SetRightLocationDropBoxCommand = new RelayCommand(param => SetRightLocation(SyncSourceType.DropBox));
            SetRightLocationGoogleDriveCommand = new RelayCommand(param => SetRightLocation(SyncSourceType.GoogleDrive));
            SetRightLocationOneDriveCommand = new RelayCommand(param => SetRightLocation(SyncSourceType.OneDrive));
        }

        /// <summary>
        /// A provider with no matching case, such as Local, leaves paths null, so nothing happens.
        /// </summary>
        private void SetLeftLocation(SyncSourceType providerType)
        {
            System.Collections.Generic.Dictionary<AbCloud.Models.Enums.CloudType, System.Collections.Generic.List<string>> paths = null;
            switch (providerType)
            {
                case SyncSourceType.DropBox:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.Dropbox);
                    break;
                case SyncSourceType.GoogleDrive:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.GoogleDrive);
                    break;
                case SyncSourceType.OneDrive:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.Onedrive);
                    break;
            }

            if (paths != null)
            {
                // Joins every list of root folders the provider reports into one array; for
                // example, two cloud types with [a] and [b, c] produce [a, b, c].
                var allPaths = paths.Values.Aggregate((p1, p2) => p1.Concat(p2).ToList()).ToArray();

                // case if there are more than one dir for the respective provider type
                if (allPaths.Length > 1)
                {
                    string selectedPath = null;
                    // The dialog goes out through the hub, so this method returns before the user
                    // chooses; the callback later opens the folder picker at the chosen root and
                    // applies the result, while a null choice or cancelling does nothing.
                    var msg = new ShowProviderDialogMessage(DialogType.Dialog_Input_OK_Cancel,
                        (string) Application.Current.FindResource("SyncManager.Dialog.Request.SyncProvider.Title"),
                        (string) Application.Current.FindResource(
                            "SyncManager.Dialog.Request.SyncProvider.Description"),
                        e =>
                        {
                            selectedPath = e;
                            if (selectedPath != null)
                            {
                                var folder = FolderPickerHelper.OpenFolderDialog(selectedPath);
                                LeftLocationCheckAndSet(folder, providerType);
                            }
                        }, () => { }, allPaths, null, null, null, null);
                    _messageHub.Publish<IShowProviderDialogMessage>(msg);
                    // PROVIDER SELECTION AND FOLDER SELECTION
                }
                else
                {
                    // FOLDER SELECTION
                    var folder = FolderPickerHelper.OpenFolderDialog(allPaths[0]);
                    // With a single root folder, the picker opens there directly without asking
                    // which root to use.
                    LeftLocationCheckAndSet(folder, providerType);
                }
            }
        }

        /// <summary>
        /// Mirrors the left-side cloud selection, but applies the chosen folder to the right
        /// source, where RightLocationCheckAndSet compares it against the left one.
        /// </summary>
        private void SetRightLocation(SyncSourceType providerType)
        {
            System.Collections.Generic.Dictionary<AbCloud.Models.Enums.CloudType,
                System.Collections.Generic.List<string>> paths = null;
            switch (providerType)
            {
                case SyncSourceType.DropBox:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.Dropbox);
                    break;
                case SyncSourceType.GoogleDrive:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.GoogleDrive);
                    break;
                case SyncSourceType.OneDrive:
                    paths = _cloudManager.GetPaths(AbCloud.Models.Enums.CloudProvider.Onedrive);
                    break;
            }

            if (paths != null)
            {
                // Each cloud type's path list is concatenated into one array of candidate roots.
                var allPaths = paths.Values.Aggregate((p1, p2) => p1.Concat(p2).ToList()).ToArray();

                // case if there are more than one dir for the respective provider type
                if (allPaths.Length > 1)
                {
                    string selectedPath = null;
                    // The callback runs only after the user picks a root in the provider dialog;
                    // the empty cancel action leaves the right location as it was.
                    var msg = new ShowProviderDialogMessage(DialogType.Dialog_Input_OK_Cancel,
                        (string) Application.Current.FindResource("SyncManager.Dialog.Request.SyncProvider.Title"),
                        (string) Application.Current.FindResource(
                            "SyncManager.Dialog.Request.SyncProvider.Description"),
                        e =>
                        {
                            selectedPath = e;
                            if (selectedPath != null)
                            {
                                var folder = FolderPickerHelper.OpenFolderDialog(selectedPath);
                                RightLocationCheckAndSet(folder, providerType);
                            }
                        }, () => { }, allPaths, null, null, null, null);
                    _messageHub.Publish<IShowProviderDialogMessage>(msg);
                    // PROVIDER SELECTION AND FOLDER SELECTION
                }
                else
                {
                    // FOLDER SELECTION
                    var folder = FolderPickerHelper.OpenFolderDialog(allPaths[0]);
                    RightLocationCheckAndSet(folder, providerType);
                }
            }
        }

        /// <summary>
        /// Moving forward never sets SelectedView directly: it publishes the next step's message,
        /// and SetView applies it once the hub delivers it back.
        /// </summary>
        private async void SetNextView(object obj)
        {
            if (SelectedView.Equals(_setNameMessage.CreationSectionName, StringComparison.OrdinalIgnoreCase))
            {
                // No extra validation happens here, because CheckUserInput already blocks Next
                // until the name is non-blank and unused.
                Publish(_setFirstFolderMessage);
            }
            else if (SelectedView.Equals(_setFirstFolderMessage.CreationSectionName, StringComparison.OrdinalIgnoreCase))
            {
                // The helper can involve the user through the hub, which is why this handler is
                // async; only a valid left source moves on to the second folder.
                if (await SourceValidationHelper.IsLeftSourceChangeValidAsync(_messageHub, _log, SyncJob,
                    ExistingSyncJobs.ToList()))
                {
                    Publish(_setSecondFolderMessage);
                }
                else
                {
                    // A rejected left folder is replaced with a resource text, so the user has to
                    // choose the folder again before the step can pass.
                    SyncJob.SyncSourceConnection.LeftSyncSource.Location =
                        (string) Application.Current.FindResource("SyncManager.JobCreation.FirstDir.Title");
                }
            }
            else if (SelectedView.Equals(_setSecondFolderMessage.CreationSectionName,
                StringComparison.OrdinalIgnoreCase))
            {
                // Only a valid right source moves on to the direction step.
                if (await SourceValidationHelper.IsRightSourceChangeValidAsync(_messageHub, _log, SyncJob,
                    ExistingSyncJobs.ToList()))
                {
                    Publish(_setSyncDirectionMessage);
                }
                else
                {
                    // A rejected right folder is replaced with its resource text in the same way
                    // as the left one.
                    SyncJob.SyncSourceConnection.RightSyncSource.Location =
                        (string) Application.Current.FindResource("SyncManager.JobCreation.SecondDir.Title");
                }
            }
            else
            {
                // This branch is reached at the direction step as well as for an unknown step
                // name, and in both cases the wizard goes back to the job overview.
                _log.Warn("Undefined View has been selected.");
                Publish(new ShowSyncJobViewMessage());
            }
        }

        /// <summary>
        /// Each step goes back one step, and going back from the name step returns to the job
        /// overview; unlike cancelling, this path does not reset the job.
        /// </summary>
        private void SetLastView(object obj)
        {
            if (SelectedView.Equals(_setNameMessage.CreationSectionName, StringComparison.OrdinalIgnoreCase))
            {
                Publish(new ShowSyncJobViewMessage());
            }
            else if (SelectedView.Equals(_setFirstFolderMessage.CreationSectionName, StringComparison.OrdinalIgnoreCase))
            {
                Publish(_setNameMessage);
            }
            else if (SelectedView.Equals(_setSecondFolderMessage.CreationSectionName,
                StringComparison.OrdinalIgnoreCase))
            {
                Publish(_setFirstFolderMessage);
            }
            else if (SelectedView.Equals(_setSyncDirectionMessage.CreationSectionName,
                StringComparison.OrdinalIgnoreCase))
            {
                Publish(_setSecondFolderMessage);
            }
            else
            {
                _log.Warn("Undefined View has been selected.");
            }
        }

        /// <summary>
        /// The overview is shown first and the wizard is reset afterwards, so the next opening
        /// starts at the name step with an empty job.
        /// </summary>
        private void CancelSyncJobCreation(object obj)
        {
            Publish(new ShowSyncJobViewMessage());
            ResetSyncJobCreation();
        }

        /// <summary>
        /// All four step messages share SetView, so a step message from anywhere on the hub
        /// switches this wizard's view.
        /// </summary>
        private void SubscribeToMessages()
        {
            Subscribe<ShowSetSyncJobNameMessage>(SetView);
            Subscribe<ShowSetFirstFolderMessage>(SetView);
            Subscribe<ShowSetSecondFolderMessage>(SetView);
            Subscribe<ShowSetSyncDirectionMessage>(SetView);
            Subscribe<NotifyNewSyncJobMessage>(NotifyForNewSyncJob);
            Subscribe<NotifyDeletedSyncJobMessage>(NotifyForDeletedSyncJob);
            Subscribe<NotifyUpdatedSyncJobMessage>(NotifyForUpdatedSyncJob);
            // Each time the creation view is shown again, the job is rebuilt, which discards any
            // input left over from an earlier visit.
            Subscribe<ShowSyncJobCreationViewMessage>(NotifyForSyncJobCreation);
        }

        private void NotifyForSyncJobCreation(ShowSyncJobCreationViewMessage obj)
        {
            InitializeSyncJob();
        }

        /// <summary>
        /// First throws when no job has the given Id; the exception is caught and logged, and the
        /// list stays as it was.
        /// </summary>
        private void NotifyForDeletedSyncJob(NotifyDeletedSyncJobMessage obj)
        {
            if (ExistingSyncJobs != null)
            {
                try
                {
                    var syncJobToRemove = ExistingSyncJobs.First(x => x.Id == obj.SyncJobId);
                    ExistingSyncJobs.Remove(syncJobToRemove);
                }
                catch (Exception e)
                {
                    _log.Warn($"Cannot remove job ({obj.SyncJobId}) from existing syncjobs");
                    _log.Error(e.Message);
                }
            }
        }

        /// <summary>
        /// The job is added as it arrives, with no check for an Id already in the list; SaveSyncJob
        /// publishes this message too, so a saved job also lands here.
        /// </summary>
        private void NotifyForNewSyncJob(NotifyNewSyncJobMessage obj)
        {
            if (ExistingSyncJobs != null)
            {
                ExistingSyncJobs.Add(obj.SyncJob);
            }
        }

        /// <summary>
        /// Single throws when zero or more than one job has the Id, and in that case the list is
        /// not changed; a successful replace moves the job to the end of the collection.
        /// </summary>
        private void NotifyForUpdatedSyncJob(NotifyUpdatedSyncJobMessage obj)
        {
            if (ExistingSyncJobs != null)
            {
                try
                {
                    var syncJobToUpdate = ExistingSyncJobs.Single(x => x.Id == obj.SyncJob.Id);
                    ExistingSyncJobs.Remove(syncJobToUpdate);
                    ExistingSyncJobs.Add(obj.SyncJob);
                }
                catch (Exception e)
                {
                    _log.Error($"{e.GetType()}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Serves as the Save command's can-execute check: the job needs a title, and both
        /// locations must be non-blank, exist as directories and differ ignoring case, with a
        /// direction other than None.
        /// </summary>
        private bool CheckSyncJob(object obj)
        {
            if (SyncJob != null && !string.IsNullOrWhiteSpace(SyncJob.Title) &&
                     !string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.LeftSyncSource.Location) &&
                     Directory.Exists(SyncJob.SyncSourceConnection.LeftSyncSource.Location) &&
                     !SyncJob.SyncSourceConnection.LeftSyncSource.Location.Equals(
                         SyncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase) &&
                     !string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.RightSyncSource.Location) &&
                     Directory.Exists(SyncJob.SyncSourceConnection.RightSyncSource.Location) &&
                     !SyncJob.SyncSourceConnection.RightSyncSource.Location.Equals(
                         SyncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase) &&
                     SyncJob.SyncSourceConnection.SyncDirection != SyncDirection.None)
            {
                // Two usage events are recorded on every evaluation that passes, one carrying the
                // direction and one carrying the on-demand flag.
                DrabeRexFacade.AddLocalEventTelemetry("UsageData", "SyncJob created",
                    $"SyncDirection:{SyncJob.SyncSourceConnection.SyncDirection}");
                DrabeRexFacade.AddLocalEventTelemetry("UsageData", "SyncJob created",
                    $"SyncPermanent:{SyncJob.IsOnDemand}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves as the Next command's can-execute check and tests only the current step; the step
        /// comparisons here are ordinal and case-sensitive, unlike the ones in SetNextView and
        /// SetLastView.
        /// </summary>
        private bool CheckUserInput(object obj)
        {
            #region Check Parameter
            if (SelectedView.Equals(_setNameMessage.CreationSectionName))
            {
                // The duplicate test ignores case, so "Backup" is refused when a job named
                // "backup" already exists, and the call also updates IsNameAlreadyAssigned.
                if (!string.IsNullOrWhiteSpace(SyncJob.Title) && !CheckIfNameAlreadyExists(SyncJob.Title))
                {
                    return true;
                }
            }
            else if (SelectedView.Equals(_setFirstFolderMessage.CreationSectionName))
            {
                // The left folder passes when it is non-blank, exists and is not the same path as
                // the right folder; at this step the right side still holds its placeholder text,
                // which does not match a real path.
                if (!string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.LeftSyncSource.Location) &&
                    Directory.Exists(SyncJob.SyncSourceConnection.LeftSyncSource.Location) &&
                    !SyncJob.SyncSourceConnection.LeftSyncSource.Location.Equals(
                        SyncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            else if (SelectedView.Equals(_setSecondFolderMessage.CreationSectionName))
            {
                if (!string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.RightSyncSource.Location) &&
                    Directory.Exists(SyncJob.SyncSourceConnection.RightSyncSource.Location) &&
                    !SyncJob.SyncSourceConnection.RightSyncSource.Location.Equals(
                        SyncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            else if (SelectedView.Equals(_setSyncDirectionMessage.CreationSectionName))
            {
                // The direction step passes once any direction other than None is chosen.
                if (SyncJob.SyncSourceConnection.SyncDirection != SyncDirection.None)
                {
                    return true;
                }
            }
            #endregion
            // An unknown step name also ends up here, which disables Next.
            return false;
        }
        /// <summary>
        /// Handles the plain local folder command: the picker gets an empty start path, and the
        /// source is marked Local.
        /// </summary>
        private void SetRightLocation(object obj)
        {
            var folder = FolderPickerHelper.OpenFolderDialog("");
            RightLocationCheckAndSet(folder, SyncSourceType.Local);
        }

        /// <summary>
        /// async void is used so the error dialog can be awaited inside a command callback;
        /// exceptions raised here are not seen by the caller.
        /// </summary>
        private async void RightLocationCheckAndSet(string folder, SyncSourceType syncSourceType)
        {
            #region Set Sync Source
            // A folder that is the left source, lies inside it or holds it is refused. The dialog's
            // accept callback is null, so only cancel completes tcs. The location is not set in
            // either case.
            if (SourceValidationHelper.IsSubDirectory(SyncJob.SyncSourceConnection.LeftSyncSource, folder))
            {
                var tcs = new TaskCompletionSource<bool>();

                _messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(DialogType.Dialog_Message_Accept_Cancel,
                    (string) Application.Current.FindResource("SyncManager.Message.Error.IdenticalFolders.Title"),
                    (string) Application.Current.FindResource("SyncManager.Message.Error.SubFolders"), null,
                    () => { tcs.SetResult(false); }, null, null, null, null));
                await tcs.Task;

                if (!tcs.Task.Result)
                {
                    _log.Warn("folder is (sub)directory of other source. Therefore, new source has not been accepted");
                }
            }
            else
            {
                // A blank folder result puts back the same placeholder text that InitializeSyncJob
                // uses, which keeps the step check from passing.
                SyncJob.SyncSourceConnection.RightSyncSource.Location = string.IsNullOrWhiteSpace(folder)
                    ? (string) Application.Current.FindResource("SyncManager.Message.Info.SelectFolder")
                    : folder;
            }
            #endregion

            // The source type is set even when the folder was refused, so it can differ from the
            // type of the location actually stored.
            SyncJob.SyncSourceConnection.RightSyncSource.SyncSourceType = syncSourceType;

        }

        /// <summary>
        /// Handles the plain local folder command for the left side.
        /// </summary>
        private void SetLeftLocation(object obj)
        {
            var folder = FolderPickerHelper.OpenFolderDialog("");
            LeftLocationCheckAndSet(folder, SyncSourceType.Local);
        }

        /// <summary>
        /// Mirrors RightLocationCheckAndSet: a folder that is the right source, lies inside it or
        /// holds it is refused, and only cancelling the error dialog completes the wait.
        /// </summary>
        private async void LeftLocationCheckAndSet(string folder, SyncSourceType syncSourceType)
        {
            #region Set Sync Source
            if (SourceValidationHelper.IsSubDirectory(SyncJob.SyncSourceConnection.RightSyncSource, folder))
            {
                var tcs = new TaskCompletionSource<bool>();
                _messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(DialogType.Dialog_Message_Accept_Cancel,
                    (string) Application.Current.FindResource("SyncManager.Message.Error.IdenticalFolders.Title"),
                    (string) Application.Current.FindResource("SyncManager.Message.Error.SubFolders"), null,
                    () => { tcs.SetResult(false); }, null, null, null, null));
                await tcs.Task;

                if (!tcs.Task.Result)
                {
                    _log.Warn("folder is (sub)directory of other source. Therefore, new source has not been accepted");
                }
            }
            else
            {
                // A blank picker result restores the placeholder text instead of storing an empty
                // location.
                SyncJob.SyncSourceConnection.LeftSyncSource.Location = string.IsNullOrWhiteSpace(folder)
                    ? (string) Application.Current.FindResource("SyncManager.Message.Info.SelectFolder")
                    : folder;
            }
            #endregion
            // The left source's type is set whether or not the folder was accepted.
            SyncJob.SyncSourceConnection.LeftSyncSource.SyncSourceType = syncSourceType;

        }

        /// <summary>
        /// Builds a fresh job with an empty title and placeholder locations on both sides, each
        /// marked Local and Fixed, with direction None; the remaining flags and the polling
        /// duration come from the current App.Settings.
        /// </summary>
        private void InitializeSyncJob()
        {
            var syncSourceConnection = new SyncSourceConnection
            {
                LeftSyncSource = new SyncSource
                {
                    Location = (string) Application.Current.FindResource("SyncManager.Message.Info.SelectFolder")
                },
                RightSyncSource = new SyncSource
                {
                    Location = (string) Application.Current.FindResource("SyncManager.Message.Info.SelectFolder")
                },
                SyncDirection = SyncDirection.None
            };
            syncSourceConnection.LeftSyncSource.SyncSourceType = SyncSourceType.Local;
            syncSourceConnection.RightSyncSource.SyncSourceType = SyncSourceType.Local;
            syncSourceConnection.RightSyncSource.DriveType = DriveType.Fixed;
            syncSourceConnection.LeftSyncSource.DriveType = DriveType.Fixed;
            // The two trailing false arguments are passed to the SyncJob constructor for every new
            // job.
            SyncJob = new SyncJob("", syncSourceConnection, App.Settings.IgnoreHiddenFiles, App.Settings.IgnoreSystemFiles,
                App.Settings.DeleteToRecycleBin, App.Settings.StopJobOnError, App.Settings.PollingDurationInSeconds,
                false, false);
            // The handler is attached after the initial values are set, so the starting None does
            // not trigger a check; each call attaches it to the new connection object only.
            syncSourceConnection.PropertyChanged += ValidateSyncDirectionChange;
        }

        /// <summary>
        /// Runs for every property change on the connection but acts only on SyncDirection; the
        /// helper receives the current job list, or null if there is none.
        /// </summary>
        private async void ValidateSyncDirectionChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SyncDirection", StringComparison.OrdinalIgnoreCase))
            {
                if (await SourceValidationHelper.IsSyncDirectionChangeValidAsync(_messageHub, _log, SyncJob,
                    ExistingSyncJobs?.ToList(), SyncJob.SyncSourceConnection.SyncDirection))
                {
                    _log.Info(
                        "User continued job creation, although there might be conflicts because of duplicate sources and a bidrectional sync direction!");
                }
                else
                {
                    _log.Info(
                        "User canceled job creation, because of duplicate sources with a bidirectional sync direction!");
                    // Setting None on refusal blocks both Next on the direction step and Save,
                    // since both checks require a direction other than None.
                    SyncJob.SyncSourceConnection.SyncDirection = SyncDirection.None;
                }
            }
        }

        /// <summary>
        /// Drive details are taken from the location at save time; for example, "E:\Photos" yields
        /// drive letter "E", and a volume serial is stored only when that drive is removable.
        /// </summary>
        private void SaveSyncJob(object obj)
        {
            if (!string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.LeftSyncSource.Location) &&
                Directory.Exists(SyncJob.SyncSourceConnection.LeftSyncSource.Location))
            {
                // A location that is blank or no longer exists skips this block and keeps the
                // Fixed drive type set by InitializeSyncJob.
                SyncJob.SyncSourceConnection.LeftSyncSource.DriveType =
                    DeviceHelper.GetDriveTypeForPath(SyncJob.SyncSourceConnection.LeftSyncSource.Location);
                SyncJob.SyncSourceConnection.LeftSyncSource.DriveLetter =
                    SyncJob.SyncSourceConnection.LeftSyncSource.Location.Substring(0, 1);
                if (SyncJob.SyncSourceConnection.LeftSyncSource.DriveType == DriveType.Removable &&
                    SyncJob.SyncSourceConnection.LeftSyncSource.DriveLetter.Length == 1)
                {
                    SyncJob.SyncSourceConnection.LeftSyncSource.VolumeSerialNumber =
                        SyncSourceHelper.GetSerial(SyncJob.SyncSourceConnection.LeftSyncSource.DriveLetter, _log);
                }
            }

            if (!string.IsNullOrWhiteSpace(SyncJob.SyncSourceConnection.RightSyncSource.Location) &&
                Directory.Exists(SyncJob.SyncSourceConnection.RightSyncSource.Location))
            {
                SyncJob.SyncSourceConnection.RightSyncSource.DriveType =
                    DeviceHelper.GetDriveTypeForPath(SyncJob.SyncSourceConnection.RightSyncSource.Location);
                SyncJob.SyncSourceConnection.RightSyncSource.DriveLetter =
                    SyncJob.SyncSourceConnection.RightSyncSource.Location.Substring(0, 1);
                if (SyncJob.SyncSourceConnection.RightSyncSource.DriveType == DriveType.Removable &&
                    SyncJob.SyncSourceConnection.RightSyncSource.DriveLetter.Length == 1)
                {
                    SyncJob.SyncSourceConnection.RightSyncSource.VolumeSerialNumber =
                        SyncSourceHelper.GetSerial(SyncJob.SyncSourceConnection.RightSyncSource.DriveLetter, _log);
                }
            }

            // LeftToRight checks whether the right folder has content, and RightToLeft checks
            // whether the left folder has content. Either one asks before saving, because the
            // description warns that files will be deleted.
            if (SyncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight ||
                SyncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
            {
                switch (SyncJob.SyncSourceConnection.SyncDirection)
                {
                    case SyncDirection.LeftToRight:
                        // Any subfolder or file in the right folder counts as content; the counts
                        // go through the whole enumeration.
                        if (Directory.EnumerateDirectories(SyncJob.SyncSourceConnection.RightSyncSource.Location)
                                .Count() > 0 || Directory
                                .EnumerateFiles(SyncJob.SyncSourceConnection.RightSyncSource.Location)
                                .Count() > 0)
                        {
                            // Confirming runs the same save sequence as below, while declining
                            // returns to the second folder step so the target can be changed.
                            var label = new ShowDialogMessage(DialogType.Dialog_Input_OK_Cancel, 
                                (string) Application.Current.FindResource("SyncManager.Dialog.Request.DeleteFiles.Title"),
                                (string) Application.Current.FindResource("SyncManager.Dialog.Request.DeleteFiles.Description"),
                                () =>
                                {
                                    Publish(new NotifyNewSyncJobMessage(SyncJob));
                                    Publish(new ShowSyncJobViewMessage());
                                    _dbService.AddOrUpdateSyncJob(SyncJob);
                                    ResetSyncJobCreation();
                                }, () =>
                                {
                                    _log.Info(
                                        "user decided to not delete existing files in target, but will fix this issue first.");
                                    Publish(_setSecondFolderMessage);
                                }, null, null, null, null);
                            _messageHub.Publish<IShowDialogMessage>(label);
                            // Returning here means saving waits for the dialog's callback.
                            return;
                        }

                        // The order is to announce the new job (which also adds it to
                        // ExistingSyncJobs through this class's own subscription), show the
                        // overview, store it and then reset; the reset replaces SyncJob, so it
                        // must come last.
                        Publish(new NotifyNewSyncJobMessage(SyncJob));
                        Publish(new ShowSyncJobViewMessage());
                        _dbService.AddOrUpdateSyncJob(SyncJob);
                        ResetSyncJobCreation();
                        return;
                    case SyncDirection.RightToLeft:
                        // For right-to-left the left folder is the target, so its content is
                        // checked instead.
                        if (Directory.EnumerateDirectories(SyncJob.SyncSourceConnection.LeftSyncSource.Location)
                                .Count() > 0 || Directory
                                .EnumerateFiles(SyncJob.SyncSourceConnection.LeftSyncSource.Location)
                                .Count() > 0)
                        {
                            var label = new ShowDialogMessage(DialogType.Dialog_Input_OK_Cancel,
                                (string) Application.Current.FindResource("SyncManager.Dialog.Request.DeleteFiles.Title"),
                                (string) Application.Current.FindResource("SyncManager.Dialog.Request.DeleteFiles.Description"),
                                () =>
                                {
                                    Publish(new NotifyNewSyncJobMessage(SyncJob));
                                    Publish(new ShowSyncJobViewMessage());
                                    _dbService.AddOrUpdateSyncJob(SyncJob);
                                    ResetSyncJobCreation();
                                }, () =>
                                {
                                    _log.Info(
                                        "user decided to not delete existing files in target, but will fix this issue first.");
                                    // Declining sends the user back to the first folder step,
                                    // where the left target is chosen.
                                    Publish(_setFirstFolderMessage);
                                }, null, null, null, null);
                            _messageHub.Publish<IShowDialogMessage>(label);
                            return;
                        }

                        Publish(new NotifyNewSyncJobMessage(SyncJob));
                        Publish(new ShowSyncJobViewMessage());
                        _dbService.AddOrUpdateSyncJob(SyncJob);
                        ResetSyncJobCreation();
                        return;
                }
            }
            else
            {
                // Any other direction saves straight away without asking for confirmation.
                Publish(new NotifyNewSyncJobMessage(SyncJob));
                Publish(new ShowSyncJobViewMessage());
                _dbService.AddOrUpdateSyncJob(SyncJob);
                ResetSyncJobCreation();
            }

        }
        #endregion

        #region Methods

        /// <summary>
        /// This is the hub handler for all four step messages, and it is the only place where step
        /// navigation updates SelectedView.
        /// </summary>
        public void SetView(IShowSyncJobCreationMessage msg)
        {
            SelectedView = msg.CreationSectionName;
        }

        /// <summary>
        /// Restores the state the constructor sets up: direction options shown, a new empty job and
        /// the name step.
        /// </summary>
        private void ResetSyncJobCreation()
        {
            ShowDirectionOptions = true;
            InitializeSyncJob();
            SelectedView = _setNameMessage.CreationSectionName;
        }

        /// <summary>
        /// Matching ignores case; if the lookup throws, for example on a job with a null title, the
        /// name counts as free and a warning is logged, and the result is always copied into
        /// IsNameAlreadyAssigned.
        /// </summary>
        public bool CheckIfNameAlreadyExists(string jobName)
        {
            bool result;
            try
            {
                result = ExistingSyncJobs.Any(x => x.Title.Equals(jobName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                _log.Warn("Cannot get existing syncjob names.");
                result = false;
            }
            IsNameAlreadyAssigned = result;
            return result;
        }

        #endregion
    }
}
