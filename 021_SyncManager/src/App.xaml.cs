/*
 * Hooks the sync manager's startup and shutdown into its base application class. It builds app
 * information with fixed feature flags and loads JSON settings, falling back to defaults.
 * AppInitialization creates the message hub and database service, builds the Autofac container
 * from them, resolves the lifecycle and tray-icon services, and then starts USB monitoring, which
 * turns plug events into hub messages. On closing, the lifecycle service can veto the exit.
 * Cleanup publishes a stop-all-jobs message before it releases the USB listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using PritaNix;
using CytaLin.Commons.Interfaces;
using TalnoRex.Helpers.Usb;
using Easy.MessageHub;
using MinoDor;
using AlbeLix.Factories;
using AlbeLix.Helper;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using MinoDor.Helper;
using LordaNia.Interface;
using PrinoTia;
using Autofac;
using Ookii.Dialogs.Wpf;
using SyncManager.Database;
using SyncManager.Helper;
using SyncManager.Interfaces.Services;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Operations;
using SyncManager.Model;
using SyncManager.Properties;
using SyncManager.View.Windows;
using AbBugReporter;



namespace SyncManager
{
    public partial class App : AbstractApplication
    {
        /// <summary>
        /// Yields null when the base settings object is not an AppSettings; MainWindow_Loaded and
        /// MainWindow_Rendered dereference it without a check.
        /// </summary>
        public new static AppSettings Settings => AbstractApplication.Settings as AppSettings;

        /// <summary>
        /// Hides the base container; it is assigned in AppInitialization and stays null until then,
        /// yet MainWindow_Rendered resolves from it.
        /// </summary>
        public new static Autofac.IContainer ViewModelContainer { get; set; }

        /// <summary>
        /// Created with the class and shared by InitializeUSBManagement, MainWindow_Closing and
        /// CleanUp, which subscribe to, start and dispose it.
        /// </summary>
        public static UsbDeviceListener USBDeviceListener = new UsbDeviceListener();

        private IMessageHub _messageHub;

        private IDbService _dbService;

        private IApplicationLifecycleService _applicationLifecycleService;

        private ITaskbarNotificationIconService _taskbarNotificationIconService;



        protected override AppInformation CreateAppInformation()
        {
            // Populating application information model with compiler feature flags inserted by the build system.
            return EvaluateCompilerFeatureFlags(AppInformationFactory.Create(SyncManager.Properties.Settings.Default.Properties, null));
        }

        /// <summary>
        /// The error is logged before the bug report is built, so it is recorded even if building
        /// or showing the popup fails.
        /// </summary>
        protected override async void HandleException(Exception ex)
        {
            Log?.Error("UNHANDLED EXCEPTION: " + ex);
            await BugReporter.ShowBugReporterPopup(BugReporter.CreateBugReport(AppInformation, ex, Log?.FetchBufferedLogItems(), PrinoTiaFacade.GetUserEmail(), PrinoTiaFacade.GetUserId(), Language?.SelectedLanguage?.LanguageName, null), Log, true, true, true, false, false, null);
        }

        protected override Window CreateMainWindow()
        {
            return new MainWindow();
        }

        protected override ISettings InitializeSettings(AppInformation appInformation)
        {
            var jsonFilePath = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);
            // This fresh AppSettings bound to the path is returned when the file is missing, when
            // Load yields null, or when loading throws.
            var settings = new AppSettings(jsonFilePath);
            try
            {
                if (File.Exists(jsonFilePath))
                    settings = AppSettings.Load(jsonFilePath) ?? settings;
            }
            catch (Exception ex)
            {
                Log?.Error("Loading settings failed!", ex);
                // The unreadable file is handed to the backup helper and the defaults above are
                // returned instead.
                SettingsFileBackupHelper.BackupInvalidSettingsFile(Log,
                    jsonFilePath);
            }

            return settings;
        }

        protected override void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With tray-on-start set or in minimized mode, the window is minimized, collapsed and
            // removed from the taskbar before the base Loaded logic runs.
            if (Settings.MinToTrayOnStartup || MinimizedMode)
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                Application.Current.MainWindow.ShowInTaskbar = false;
            }

            base.MainWindow_Loaded(sender, e);
        }

        protected override void MainWindow_Rendered(object sender, EventArgs e)
        {
            base.MainWindow_Rendered(sender, e);
            // Permanent jobs run only after the trial check, which has just marked an expired
            // trial in IsExpired.
            if (!Settings.IsExpired) ViewModelContainer.Resolve<ISyncJobDashboardViewModel>().StartPolling();
        }

        protected override void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // When the lifecycle service vetoes the close, nothing is released and the base
            // closing handler is skipped; release errors below are only logged, so the close still
            // proceeds.
            e.Cancel = !_applicationLifecycleService.CanExitApplication();

            if (!e.Cancel)
            {
                try
                {
                    USBDeviceListener.Dispose();
                    _taskbarNotificationIconService.Stop();

                }
                catch (Exception exception)
                {
                    Log.Error("Error during WindowClosing.", exception);
                }

                base.MainWindow_Closing(sender, e);
            }
        }

        private void CheckIfOldSetupUninstallSolution()
        {
            var args = Environment.GetCommandLineArgs();
            // Acts only when the command line contains UninstallParameter; then every other
            // process sharing this process's name, told apart by Id, is killed if it is still
            // running.
            if (args.Any(arg => arg == UninstallParameter))
            {
                var ownProcess = Process.GetCurrentProcess();
                var runningProcesses = Process.GetProcessesByName(ownProcess?.ProcessName ?? "SyncManager");
                var otherProccesses = runningProcesses.Where(p => p.Id != ownProcess.Id).ToList();
                foreach (var proc in otherProccesses)
                {
                    if (!proc.HasExited)
                        proc.Kill();
                }
            }
        }

        protected override bool InitializeSingleInstance()
        {
            // The kill check runs only when the base single-instance setup fails, and the failure
            // result is still returned unchanged.
            var success = base.InitializeSingleInstance();
            if (!success)
            {
                CheckIfOldSetupUninstallSolution();
            }
            return success;
        }

        protected override void AppInitialization()
        {
            // The container registers the hub and the database service, so both must exist before
            // it is built, and the two services can only be resolved after that.
            _messageHub = SyncManagerBootstrapper.SetupMessageHub(Log, AppInformation);
            _dbService = new DatabaseService(Log, AppInformation);

            ViewModelContainer = SyncManagerBootstrapper.BuildViewModelContainer(Log, AppInformation, _messageHub, _dbService, Language);

            _applicationLifecycleService = ViewModelContainer.Resolve<IApplicationLifecycleService>();
            _taskbarNotificationIconService = ViewModelContainer.Resolve<ITaskbarNotificationIconService>();
            // An outdated database is only logged; initialization continues either way.
            if (_dbService.IsDatabaseValid())
            {
                Log.Info("Database is uptodate.");
            }
            else
            {
                Log.Error("Database is too old");
            }


            // Started last because its handlers publish on _messageHub, which must exist by then.
            InitializeUSBManagement();
        }

        protected override void CleanUp()
        {
            // _messageHub is null if AppInitialization never ran; otherwise jobs are told to stop
            // before the listener and base cleanup are released.
            _messageHub?.Publish(new StopAllSyncJobsMessage());

            USBDeviceListener?.Dispose();
            
            base.CleanUp();
        }

        private void InitializeUSBManagement()
        {
            // Handlers are attached before StartListener, so events raised once it starts reach
            // them.
            USBDeviceListener.UsbDeviceAdded += Listener_UsbDeviceAdded;
            USBDeviceListener.UsbDeviceRemoved += Listener_UsbDeviceRemoved;
            USBDeviceListener.StartListener(5000);
        }

        private void Listener_UsbDeviceRemoved(string serialNumber, List<USBDevicePartition> partitions)
        {
            Log.Info($"USB device (Serial: {serialNumber} has been plugged out.");
            _messageHub.Publish(new UsbDeviceRemovedMessage(serialNumber, partitions));
        }

        private void Listener_UsbDeviceAdded(string serialNumber, List<USBDevicePartition> partitions)
        {
            Log.Info($"USB device (Serial: {serialNumber}) has been plugged in.");
            _messageHub.Publish(new UsbDeviceAddedMessage(serialNumber, partitions));
        }

        private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
        {
            // Overwrites the flags with fixed values, whatever the factory produced, and returns
            // the same mutated object.
            appInformation.Purpose = Purpose.Full;
            appInformation.Features.LiteRegistration = true;
            appInformation.Features.Advertisements = true;
            appInformation.Features.TipScreen = false;
            appInformation.Features.Expires = true;
            return appInformation;

        }
    }
}
