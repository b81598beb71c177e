using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using AbBugReporter;
using AbBugReporter.Model.BugReports;
using AlbeLix;
using AlbeLix.Helper;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using LordaNia;
using LordaNia.Model;
using CytaLin;
using CytaLin.Commons.Interfaces;
using AbControlledAccess.Services;
using AbControlledAccess.Services.Interfaces;
using MinoDor.Helper;
using MinoDor.Model;
using MinoDor.Model.LanvenexRegistration;
using MinoDor.Model.TipScreen;
using MinoDor.Model.TrialScreen;
using MinoDor.View.Controls.TipScreen;
using MinoDor.View.Controls.TrialScreen;
using MinoDor.ViewModel.Commands;
using PrinoTia;
using AbAnalytics;
using AbNotification;
using PrinoTia.Model.Enums;
using DrabeRex;
using CytaLin.Commons.Enumerations;
using EltaNo;
using EltaNo.Model;
using EltaNo.Model.Enums;
using EltaNo.Model.Interfaces;
using EltaNo.Model.Models;
using System.Diagnostics.CodeAnalysis;

namespace MinoDor
{
    /// <summary>
    /// Base class for obrotia wpf (!) applications.
    /// Inherit from this class instead of the WPF <see cref="Application"/> class to gain boiler plate functionality.
    /// </summary>
    public abstract class AbstractApplication : Application
    {
        /// <summary>
        /// Indicates whether the application was launched for installation tasks.
        /// </summary>
        public static readonly string InstallParameter         = "-install";
        /// <summary>
        /// Indicates whether the application was launched silently.
        /// </summary>
        public static readonly string SilentParameter          = "-silent";
        /// <summary>
        /// Indicates whether the application window is supposed to be minimized.
        /// </summary>
        public static readonly string MinimizedParameter       = "-minimized";
        /// <summary>
        /// Indicates whether the application was launched per autorun task.
        /// </summary>
        public static readonly string AutorunParameter         = "-autorun";
        /// <summary>
        /// Indicates whether the application was launched for uninstallation tasks.
        /// </summary>
        public static readonly string UninstallParameter       = "-uninstall";
        /// <summary>
        /// Indicates whether the application was launched in test mode.
        /// </summary>
        public static readonly string TestParameter            = "-test";
        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate a running trial.
        /// </summary>
        public static readonly string TestTrial15Parameter     = "-testTrial15";
        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate an expired trial.
        /// </summary>
        public static readonly string TestTrialOverParameter   = "-testTrialOver";
        /// <summary>
        /// Indicates whether the applicaiton was launched in test mode to simulate an first time expired trial.
        /// </summary>
        public static readonly string TestTrialOverFirstTimeParameter = "-testTrialOverFirstTime";
        /// <summary>
        /// Indicates whether the applicaiton was launched to test the bug reporter. An exception is thrown without registering a global exception handler.
        /// </summary>
        public static readonly string BugReporterParameter     = "-bugreporter";
        /// <summary>
        /// Indicates whether the applicaiton was launched to test the registration dialog. An exception is thrown without registering a global exception handler.
        /// </summary>
        public static readonly string TestRegistrationParameter = "-testRegistration";
        /// <summary>
        /// Indicates whether the application was launched to be verbose and print additional information to console.
        /// </summary>
        public static readonly string InfoParameter            = "-info";
        /// <summary>
        /// Indicates whether the application was launched in debug mode.
        /// </summary>
        public static readonly string DebugParameter           = "-debug";
        
        /// <summary>
        /// Holds whether the application is shutting down because of a second instance startup.
        /// </summary>
        public static bool IsShuttingDownFromSingleInstance { get; protected set; } = false;
        
        /// <summary>
        /// Stays null unless ShowSplashScreen created a splash.
        /// </summary>
        private SplashScreen _splashScreen;

        /// <summary>
        /// Category shared by all lifecycle telemetry events: install, uninstall, start and
        /// shutdown.
        /// </summary>
        private static readonly string TelemetryCategory = "application";

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractApplication"/> class.
        /// </summary>
        protected AbstractApplication()
        {
            // SessionEnding is a static event, so this instance stays referenced by it for the
            // lifetime of the process.
            Startup += AbstractApplication_Startup;
            Exit += OnExit;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// Initialization method that gets called when application starts.
        /// This method creates the <see cref="AppInformation"/>, initializes the <see cref="Logger"/>, initializes the <see cref="BugReporter"/>, evaluates the command line arguments and stars the main window or exits.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        [SuppressMessage("Major Code Smell", "S3168:\"async\" methods should not return \"void\"", Justification = "Async void is acceptable for state startup")]
        protected virtual async void AbstractApplication_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // This must come first, because the single-instance name, the debug flag and the
                // logger all read AppInformation.
                AppInformation = CreateAppInformation();//创建了appinformation

                // evaluate debug parameter before logger is used
                EvaluateDebugCommandLineParameter();

                if (!InitializeSingleInstance())//运行单个实例
                {
                    // Set before Shutdown so that OnExit skips stop tracking and CleanUp, and
                    // MainWindow_Closing skips storing placement. The logger and settings were
                    // never created on this path.
                    IsShuttingDownFromSingleInstance = true;
                    Shutdown();
                    return;
                }
                else
                {
                    // The log level depends on DebugMode, which the -debug check above has already
                    // set.
                    InitializeLogger(AppInformation);//初始化日志

                }

            }
            catch (Exception exception)
            {
                // Reached when creating AppInformation, the single-instance check or the logger
                // throws. No logger exists yet to record anything, so the process is ended at once
                // and the Exit handlers never run.
                Environment.FailFast("Error initializing logger", exception);
            }

            try
            {
                // A failure here is only logged. Startup continues without a global exception
                // handler.
                InitializeBugReporter();//报告错误
            }
            catch (Exception exception)
            {
                Log.Error("Error while initializing BugReporter", exception);
            }

            // Settings are loaded before the language, because the stored language comes from
            // them.
            Settings = InitializeSettings(AppInformation);//初始化用户的设置文件
            Log.Info("Settings initialized");

            InitializeLanguage(Settings.Language, Log);//初始化语言包
            // Telemetry is initialised after the language so it gets the selected culture. A null
            // selection passes a null culture.
            InitializeTelemetry(AppInformation, Language?.SelectedLanguage, Log);//遥测
            NotificationManager = new NotificationManager();

            // Returning false skips start tracking and all UI. Install and uninstall have already
            // requested shutdown at this point.
            if (!EvaluateCommandLineParameters()) return;//命令行赋值
            // Counted only after parameter evaluation, so install, uninstall, bug reporter and
            // test-registration runs are never recorded as starts.
            OnTrackStart(AutorunMode);
            // Set only after the command line is handled. Until ShowMainWindow switches to
            // OnMainWindowClose, closing registration, splash or trial windows does not end the
            // process. In silent mode the process keeps running until something calls Shutdown
            // explicitly.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Log.Info("CommandLine parameters evaluated!");

            if (SilentMode)
            {
                Log.Info("Started in SilentMode.");
                return;
            }

            // Startup resumes after this await on the UI dispatcher. Since the handler is async
            // void, exceptions thrown after this point surface on the dispatcher, where the
            // handler from InitializeBugReporter catches them if one was installed.
            if (await CheckRegistration(AppInformation))//检查注册
            {
                Log.Info("Registration checked");

                CallAnalytics();//初始化统计类

                // This runs after CheckRegistration because it reads the registered user's email.
                if (CheckLanvenexRegistration(AppInformation))
                {
                    Log.Info("CheckLanvenexRegistration called");

                    // The splash stays up while AppInitialization runs. It is hidden only after
                    // the main window is shown, so there is no gap with nothing on screen.
                    ShowSplashScreen();//显示闪屏画面

                    AppInitialization();//应用程序的初始化
                    Log.Info("App initialized");

                    ShowMainWindow();//由应用实现的虚方法，该方法用于初始化MainWindow

                    HideSplashScreen();

                    // This runs last and is not awaited, so startup never waits on the update
                    // server.
                    CheckForUpdate();
                }
                else
                {
                    // Exit code 1 when the CheckLanvenexRegistration check fails.
                    Shutdown(1);
                }

            }
            else
            {
                // Exit code 1 when registration was not completed.
                Shutdown(1);
            }
        }

        /// <summary>
        /// Creates a new object of type <see cref="AppInformation"/>.
        /// </summary>
        /// <returns>paramless creation and configuration of <see cref="AppInformation"/></returns>
        protected abstract AppInformation CreateAppInformation();

        /// <summary>
        /// Application specific initialization that is executed before the main window is shown.
        /// </summary>
        protected abstract void AppInitialization();
        
        /// <summary>
        /// Checks for new application updates.
        /// </summary>
        protected virtual void CheckForUpdate()//检查是否存在更新的x
        {
            // This setting is read only here, so changing it at runtime takes effect at the next
            // start.
            if (!Settings.IsAutomaticUpdateEnabled)
            {
                // no action if automatic update are not enabled (this is only checked on startup)
                return;
            }
            Log.Info("Checked for update");

            IEltaNoManager updateManager = new EltaNoManager(
                Log,
                new EltaNo.Model.Remote.RemoteUpdateService(
                    Log,
                    new EltaNo.Model.Remote.RemoteUpdateEndpoint(
                        AppInformation,
                        Log,
                        EltaNoFacade.RemoteUpdateHost,
                        EltaNoFacade.UpdateToken
                    ),
                    EltaNoFacade.GetDownloadDirectory(AppInformation)
                )
            );

            // False means only regular releases are requested during the check and the download.
            bool releaseCandidate = false;

            // The check runs without being awaited. Its outcome is handled only in the
            // continuation and is never returned to the caller.
            updateManager
            .CheckForUpdateAsync(
                AppInformation,
                Language.SelectedLanguage.CultureInfo,
                releaseCandidate
            )
            .ContinueWith(result =>
            {
                if (result.Exception != null)
                {
                    Log.Error("");
                }
                else if (result.Result == null)
                {
                    Log.Error("");
                }
                else if (result.Result.IsUpdateAvailable)
                {
                    // Automatic updates are downloaded first, and the user is notified only once
                    // the download has finished.
                    if (result.Result.UpdateType == UpdateType.DirectDownload)
                    {
                        // download and apply update
                        updateManager.RetrieveUpdateAsync(
                            AppInformation,
                            Language.SelectedLanguage.CultureInfo,
                            releaseCandidate,
                            e =>
                            {
                                // Only the Finished state triggers a notification; progress and
                                // other states are ignored.
                                switch (e.UpdateDownloadState)
                                {
                                    case UpdateDownloadState.Finished:
                                        Dispatcher.Invoke(() => UpdateDownloaded(result.Result));
                                        break;
                                }
                            }
                        );
                    }
                    else
                    {
                        // show dialog to user and send to website on accept
                        Dispatcher.Invoke(() => ManualUpdateAvailable(result.Result));
                    }
                }
            });
        }

        /// <summary>
        /// Called on main thread when update has been downloaded.
        /// </summary>
        /// <param name="result">the update result</param>
        protected virtual void UpdateDownloaded(UpdateCheckResult result)//在更新检查完成时显示消息
        {
            // The version is shown with two decimals and invariant formatting. For example, 2.5
            // becomes "2.50" and 3.456 becomes "3.46".
            if (result != null)
                UpdateMessageHelper.ShowUpdateAvailable(AppInformation.Title, FormattableString.Invariant($"{result.UpdateVersion:0.00}"), Log);
        }

        /// <summary>
        /// Called when an update is available but cannot be downloaded automatically (i.e. not an automatic update) or should not be downloaded automatically.
        /// </summary>
        /// <param name="result">the update result</param>
        protected virtual void ManualUpdateAvailable(UpdateCheckResult result)
        {
            // Both result and result.UpdateUri must be non-null here, because ToString is called
            // on the URI. The version uses the same two-decimal format as UpdateDownloaded.
            UpdateMessageHelper.ShowManualUpdateAvailable(AppInformation.Title, result.UpdateUri.ToString(), FormattableString.Invariant($"{result.UpdateVersion:0.00}"), Log);
        }

        /// <summary>
        /// Method to call Analytics methods
        /// </summary>
        protected virtual void CallAnalytics()
        {
            // Analytics is skipped for Coupon builds and when no user email is stored.
            if(AppInformation.Purpose != Purpose.Coupon && !string.IsNullOrEmpty(PrinoTiaFacade.GetUserEmail()))
            {
                try
                {
                    AbAnalyticsFacade.Compose(AppInformation, PrinoTiaFacade.GetUserEmail(), PrinoTiaFacade.GetUserId(), Language, Log);
                    // This call runs detached and logs its own errors. The catch below therefore
                    // only covers synchronous failures such as those from Compose.
                    AlbeLix.Helper.TaskHelper.RunAsyncMethodAndLogErrors(AbAnalyticsFacade.TrackPromoTag, Log);
                    Log.Info("Analytics called");
                }
                catch(Exception ex)
                {
                    Log.Error("Error while calling Analytics", ex);
                }
            }
        }

        /// <summary>
        /// Event handler for <see cref="FrameworkElement.Loaded"/> event of main window.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event args</param>
        protected virtual void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded, before the first render, so the window appears directly at its
            // restored place.
            RestoreWindowSizeAndPosition(sender as Window);
        }

        /// <summary>
        /// Stores persistent window size and position for window to settings.<br />
        /// Only applied if <see cref="Settings"/> is not null and <see cref="Window.WindowState"/> is set to <see cref="WindowState.Normal"/>.
        /// </summary>
        /// <param name="window">the window</param>
        protected virtual void StoreWindowSizeAndPosition(Window window)
        {
            if (window == null || Settings == null || AppInformation == null) return;


            // A minimized or hidden window is not stored, so closing while minimized keeps the
            // last normal placement.
            if (window.WindowState == WindowState.Minimized || window.Visibility != System.Windows.Visibility.Visible) return;
            
            Settings.IsMainWindowMaximized = window.WindowState == WindowState.Maximized;
            Settings.MainWindowLeft = window.Left;
            Settings.MainWindowTop = window.Top;
            Settings.MainWindowHeight = window.Height;
            Settings.MainWindowWidth = window.Width;
        }

        /// <summary>
        /// Restores window size and position from settings.
        /// </summary>
        /// <param name="window">the window</param>
        protected virtual void RestoreWindowSizeAndPosition(Window window)
        {
            if (window == null || Settings == null) return;
            // If any of the four values is missing, such as on first run, the window keeps the
            // placement it was created with.
            if (!Settings.MainWindowLeft.HasValue || !Settings.MainWindowTop.HasValue || !Settings.MainWindowWidth.HasValue || !Settings.MainWindowHeight.HasValue) return;

            var left = Settings.MainWindowLeft.Value;
            var top = Settings.MainWindowTop.Value;
            var width = Settings.MainWindowWidth.Value;
            var height = Settings.MainWindowHeight.Value;

            // The saved centre point picks the monitor. For example, left 1800 and width 400 give
            // centerX 2000, so the window belongs to whichever monitor contains x = 2000, even if
            // its left edge lies on another monitor.
            var centerX = left + width / 2;
            var centerY = top + height / 2;
            var monitors = MonitorHelper.GetAllMonitors();
            var monitor = MonitorHelper.GetMonitorFromPoint(monitors, centerX, centerY);

            // if app window would be off screen, take primary monitor
            if (monitor == null)
            {
                // If there is no primary monitor, or no centred rect below, the window keeps its
                // created placement.
                var primaryMonitor = monitors.Find(p => p.IsPrimary);
                if (primaryMonitor != null)
                {
                    var rect = MonitorHelper.GetCenteredAppRectInMonitor(primaryMonitor, width, height);
                    if (rect != null)
                    {
                        window.Left = rect.Value.Left;
                        window.Top = rect.Value.Top;
                        window.Width = rect.Value.Width;
                        window.Height = rect.Value.Height;
                    }
                }
            }
            else
            {
                // monitor where app is located in had been found
                var preservedLocation = new Rect(left, top, width, height);
                // A window that lies fully inside one monitor is restored exactly. Any overhang
                // moves it to the centre of that same monitor instead.
                if (MonitorHelper.IsRectangleCompletelyInMonitor(monitor, preservedLocation))
                {
                    // app is completely on screen, just restore last position
                    window.Left = left;
                    window.Top = top;
                    window.Width = width;
                    window.Height = height;
                }
                else
                {
                    // app would have some part off screen, so center it
                    var rect = MonitorHelper.GetCenteredAppRectInMonitor(monitor, width, height);
                    if (rect != null)
                    {
                        window.Left = rect.Value.Left;
                        window.Top = rect.Value.Top;
                        window.Width = rect.Value.Width;
                        window.Height = rect.Value.Height;
                    }
                }
            }

            // maximize according to last usage
            if (Settings.IsMainWindowMaximized) window.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Is called when the main window has been rendered per first time.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        protected virtual void MainWindow_Rendered(object sender, EventArgs e)
        {
            // The trial screen waits for the first render so it can be owned by a visible main
            // window. It may shut the app down.
            ShowTrialScreen();
        }

        /// <summary>
        /// Event handler for <see cref="SystemEvents.SessionEnding"/> (system shutdown).
        /// Tracks usage telemetry (if enabled by Features) and cleans up resources (logger).
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        protected virtual void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Set before CleanUp so that the Exit event which follows skips a second OnTrackStop
            // and a second CleanUp.
            _sessionEnded = true;
            // Session end is never blocked by this app.
            e.Cancel = false;
            try
            {
                // With systemShutdown true the event is only stored locally, not sent. The next
                // OnTrackStart sends it along with any other pending entries.
                OnTrackStop(true);
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
            }
            finally
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Event handler for <see cref="Application.Exit"/>.
        /// Routes to <see cref="CleanUp"/>.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        protected virtual void OnExit(object sender, ExitEventArgs e)
        {
            // A system shutdown has already run OnTrackStop and CleanUp in
            // SystemEvents_SessionEnding. A second-instance exit has nothing to save.
            if (!_sessionEnded && !IsShuttingDownFromSingleInstance)
            {
                // do not call OnTrackStop on system shutdown or on single instance shutdown
                try
                {
                    OnTrackStop(false);
                }
                catch (Exception ex)
                {
                    Log?.Error(ex);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        /// <summary>
        /// Cleans up resources (saves <see cref="Settings"/>, shuts down logger).
        /// </summary>
        [SuppressMessage("Code Analysis", "CA1031:Do not catch general exception types")]
        protected virtual void CleanUp()
        {
            try
            {
                if (Settings != null)
                {
                    // The settings file records the version that last saved it.
                    Settings.Version = AppInformation.Version;
                    Settings.Save();
                }
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
            }
            finally
            {
                // This runs in finally and last, so errors from saving are still logged before the
                // logger stops.
                Log?.Shutdown();
            }
        }

        /// <summary>
        /// Event handler for <see cref="Window.Closing"/>.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        [SuppressMessage("Code Analysis", "CA1062:Validate arguments of public methods")]
        protected virtual void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // An instance shutting down for another one neither overwrites the stored placement
            // nor shows the tip screen.
            if (!IsShuttingDownFromSingleInstance)
            {
                StoreWindowSizeAndPosition(sender as Window);
                // The tip screen is modal, so the window closes only after the user dismisses it.
                if (AppInformation.Features.TipScreen) ShowTipScreen();
            }
        }

        /// <summary>
        /// Checks is splash screen is enabled
        /// </summary>
        protected virtual bool IsSplashScreenEnabled => false;

        /// <summary>
        /// Gets the image for splash screen resource path
        /// </summary>
        protected virtual string GetSplashScreenResourcePath()
        {
            return null;
        }

        /// <summary>
        /// Returns the <see cref="TipScreenParameter"/>.
        /// </summary>
        /// <returns>an TipScreenParameter object</returns>
        protected virtual TipScreenParameter GetTipScreenParameter()
        {
            var tipScreenParameter = new TipScreenParameter
            {
                AppInformation = AppInformation,
                Price = AppInformation.Price,
                Language = Language
            };
            return tipScreenParameter;
        }

        /// <summary>
        /// Returns the <see cref="TrialScreenParameter"/> to decide nag screen look.
        /// </summary>
        /// <returns>a <see cref="TrialScreenParameter"/> object</returns>
        [SuppressMessage("Code Analysis", "CA1031:Do not catch general exception types")]
        protected virtual TrialScreenParameter GetTrialScreenParameter()
        {
            const int maxDays = 30; // default is 30
            var trialScreenParameter = new TrialScreenParameter
            {
                AppInformation = AppInformation,
                Price = AppInformation.Price,
                Language = Language,
                MaxDays = maxDays
            };

            trialScreenParameter.DaysLeft = TrialHelper.GetDaysLeft(maxDays, TestTrial15Mode, Log);

            if (TestTrialOverMode || TestTrialOverFirstTimeMode)
            {
                trialScreenParameter.DaysLeft = 0;
            }

            if (TestTrialOverFirstTimeMode)
            {
                // Clearing IsExpired makes the trial-over screen show its first-time variant on
                // every test run.
                Settings.IsExpired = false;
            }

            return trialScreenParameter;
        }

        /// <summary>
        /// Tracks an install event for telemetry.
        /// </summary>
        protected virtual void OnTrackInstall()
        {
            DrabeRexFacade.SendOrAddEventTelemetry(TelemetryCategory, "install");
        }

        /// <summary>
        /// Tracks an uninstall event for telemetry and sends local telemetry data.
        /// </summary>
        protected virtual void OnTrackUninstall()
        {
            DrabeRexFacade.AddLocalEventTelemetry(TelemetryCategory, "uninstall", false);
            // Local entries are sent only if at least one is queued. The uninstall event just
            // added normally makes the count at least 1.
            if (DrabeRexFacade.GetTelemetryEntryCount() > 0) DrabeRexFacade.SendLocalTelemetry(true);
        }

        /// <summary>
        /// Tracks an start event for telemetry and sends local telemetry data.
        /// </summary>
        /// <param name="autorun">Flag indicates whether the start event was an autorun task.</param>
        protected virtual void OnTrackStart(bool autorun)
        {
            DrabeRexFacade.AddLocalEventTelemetry(TelemetryCategory, "start", autorun);
            if (DrabeRexFacade.GetTelemetryEntryCount() > 0) DrabeRexFacade.SendLocalTelemetry(true);
        }
        
        /// <summary>
        /// Tracks an stop event for telemetry and sends local telemetry data.
        /// </summary>
        /// <param name="systemShutdown">Flag indicates whether the stop event was an system shutdown.</param>
        protected virtual void OnTrackStop(bool systemShutdown)
        {
            // Install and uninstall runs also end through OnExit; this guard keeps them from
            // recording a shutdown event.
            if (!InstallMode && !UninstallMode)
            {
                DrabeRexFacade.AddLocalEventTelemetry(TelemetryCategory, "shutdown", systemShutdown);
                // On system shutdown the event stays local and is sent at the next start.
                if (!systemShutdown)
                    if (DrabeRexFacade.GetTelemetryEntryCount() > 0) DrabeRexFacade.SendLocalTelemetry(true);
            }
        }

        /// <summary>
        /// Method that is called when install mode is triggered and installation should be executed.
        /// </summary>
        protected virtual void OnInstallMode()
        {
            
        }

        /// <summary>
        /// Method that is called when uninstall mode is triggered and uninstallation should be executed.
        /// </summary>
        protected virtual void OnUninstallMode()
        {
            
        }

        /// <summary>
        /// Method that is called when silent mode is triggered and something special should be taken care of.
        /// </summary>
        protected virtual void OnSilentMode()
        {
            
        }

        /// <summary>
        /// Method that is called when minimized mode is triggered and something special should be taken care of.
        /// </summary>
        protected virtual void OnMinimizedMode()
        {
            
        }

        /// <summary>
        /// Method that is called when debug mode is triggered.
        /// </summary>
        protected virtual void OnDebugMode()
        {
            AppInformation.DebugMode = true;
        }

        /// <summary>
        /// Method that is called when test mode is triggered and something special should be taken care of.
        /// </summary>
        protected virtual void OnTestMode()
        {
            // The version stays as it is: a test start must not begin a trial of its own.
        }

        /// <summary>
        /// Method that is called when info mode is triggered and something special should be taken care of.
        /// </summary>
        protected virtual void OnInfoMode()
        {
            MessageBox.Show("PromoTag: " + AppInformation.PromoTag);
        }

        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate a bug report.
        /// </summary>
        protected virtual void OnBugReporterMode()
        {
            try
            {
                // The exception is thrown and caught here so that HandleException runs directly,
                // whether or not a global handler is installed.
                throw new ApplicationException("This is a bug reporter test!");
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate registration.
        /// </summary>
        [SuppressMessage("Code Analysis", "CA1031:Do not catch general exception types")]
        protected virtual async void OnTestRegistrationMode()
        {
            // setup fake app info which requires registration but has no correct data
            AppInformation.Features.LiteRegistration = true;
            // These changes affect the shared static AppInformation for the rest of the process.
            AppInformation.Purpose = Purpose.Test;
            AppInformation.CompanyName = "Obrotia-Test";

            PrinoTiaFacade.Compose(
                AppInformation,
                Language.SelectedLanguage.CultureInfo,
                Log,
                PrinoTiaTypeEnum.LiteRegistration,
                Language
            );

            await PrinoTiaFacade.StartRegistration();

            // cleaning up test registry and product folder
            var dir = ApplicationPathHelper.GetCompanyLocalAppDataPath(AppInformation.CompanyName);
            if (Directory.Exists(dir))
            {
                // This is a recursive delete of the whole folder, including any files left by the
                // test registration.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Initializes the single instance mechanism.
        /// </summary>
        /// <returns></returns>
        protected  virtual bool InitializeSingleInstance()
        {
            // The instance key is built from AppName alone, so two builds with the same AppName
            // are treated as one instance.
            return SingleInstance.Register(
                $"Obrotia.{AppInformation.AppName}",
                new ShowApplicationCommand(),
                true);
        }
        
        /// <summary>
        /// Reads the command line arguments and specially handles debug paramters (since these must be done before logger initialization).
        /// </summary>
        protected virtual void EvaluateDebugCommandLineParameter()
        {
            // This is checked separately, before the logger exists, because InitializeLogger picks
            // the Debug level from AppInformation.DebugMode. The match is exact and
            // case-sensitive.
            if (Environment.GetCommandLineArgs().Any(arg => arg == DebugParameter)) OnDebugMode();
        }

        /// <summary>
        /// Reads the command line arguments.
        /// </summary>
        /// <returns>'true' if the application should continue; 'false' if the application should terminate.</returns>
        protected virtual bool EvaluateCommandLineParameters() // HINT: returning false leads to early termination
        {
            // Each flag is an exact, case-sensitive match, so "-Install" is not recognised. The
            // flags are independent of each other. The checks below set the precedence: install,
            // then uninstall, then bug reporter, then test registration, then the remaining modes.
            InstallMode = Environment.GetCommandLineArgs().Any(arg => arg == InstallParameter);
            UninstallMode = Environment.GetCommandLineArgs().Any(arg => arg == UninstallParameter);
            SilentMode = Environment.GetCommandLineArgs().Any(arg => arg == SilentParameter);
            MinimizedMode = Environment.GetCommandLineArgs().Any(arg => arg == MinimizedParameter);
            TestMode = Environment.GetCommandLineArgs().Any(arg => arg == TestParameter);
            TestTrial15Mode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrial15Parameter);
            TestTrialOverMode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrialOverParameter);
            TestTrialOverFirstTimeMode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrialOverFirstTimeParameter);
            BugReporterMode = Environment.GetCommandLineArgs().Any(arg => arg == BugReporterParameter);
            TestRegistrationMode = Environment.GetCommandLineArgs().Any(arg => arg == TestRegistrationParameter);
            InfoMode = Environment.GetCommandLineArgs().Any(arg => arg == InfoParameter);
            AutorunMode = Environment.GetCommandLineArgs().Any(arg => arg == AutorunParameter);


            if (InstallMode)
            {
                OnTrackInstall();
                // Install mode also grants controlled-folder access before the subclass install
                // hook runs.
                ProvideAccessToControlledFolder();
                OnInstallMode();
                Current.Shutdown();
                return false;
            }

            if (UninstallMode)
            {
                OnTrackUninstall();
                OnUninstallMode();
                Current.Shutdown();
                return false;
            }
            
            if (BugReporterMode)
            {
                OnBugReporterMode();
                // don't leave a running application but do not exit with Exception Code
                return false;
            }

            if (TestTrial15Mode || TestTrialOverMode || TestTrialOverFirstTimeMode)
            {
                // The test trial flags force Expires, so the trial screens appear even for apps
                // that do not normally expire.
                AppInformation.Features.Expires = true;
            }

            if (TestRegistrationMode)
            {
                OnTestRegistrationMode();
                // don't leave a running application but do not exit with Exception Code (else UI test will run into NullReferenceException)
                Current?.Shutdown();
                return false;
            }

            if (InfoMode) OnInfoMode();
            if (TestMode) OnTestMode();
            if (SilentMode) OnSilentMode();
            if (MinimizedMode) OnMinimizedMode();
            
            return true;
        }

        /// <summary>
        /// Creates and shows a <see cref="SplashScreen"/>.
        /// </summary>
        protected virtual void ShowSplashScreen()
        {
            // A minimized start never shows a splash.
            if (IsSplashScreenEnabled && !MinimizedMode)
            {
                string splashScreenResourcePath = GetSplashScreenResourcePath();
                if (string.IsNullOrEmpty(splashScreenResourcePath))
                {
                    // When the override returns null or empty, the default image in the entry
                    // assembly is used.
                    _splashScreen = new SplashScreen(
                        Assembly.GetEntryAssembly(),
                        "/Resources/Images/SplashScreen.png"
                    );
                }
                else
                {
                    _splashScreen = new SplashScreen(
                        Assembly.GetEntryAssembly(),
                        splashScreenResourcePath
                    );
                }
                // false turns off auto-close, so the splash stays up until HideSplashScreen closes
                // it.
                _splashScreen.Show(false);
            }

            Log.Info("ShowSplashScreen called");
        }

        /// <summary>
        /// Closes the <see cref="SplashScreen"/>.
        /// </summary>
        protected virtual void HideSplashScreen()
        {
            // Closes immediately without a fade. It does nothing when no splash was shown.
            _splashScreen?.Close(TimeSpan.Zero);

            Log.Info("HideSplashScreen called");
        }

        /// <summary>
        /// Shows the <see cref="TipScreenWindow"/>.
        /// </summary>
        [SuppressMessage("Code Analysis", "CA1031:Do not catch general exception types")]
        protected virtual void ShowTipScreen()
        {
            var tipScreenParameter = GetTipScreenParameter();

            // Overrides that return no AppInformation get the shared instance.
            if (tipScreenParameter.AppInformation == null) tipScreenParameter.AppInformation = AppInformation;

            var tipScreenWindow = new TipScreenWindow(tipScreenParameter)
            {
                Owner = MainWindow,
                Title = AppInformation.Title
            };
            tipScreenWindow.ShowDialog();
        }

        /// <summary>
        /// Method that is called when <see cref="ShowTrialScreen"/> was closed by user while being in expired state.
        /// </summary>
        protected virtual void OnTrialExpired()
        {
            // Exit code 1 signals an expired trial.
            Current.Shutdown(1);
        }

        /// <summary>
        /// Shows the <see cref="TrialScreenWindow"/>.
        /// </summary>
        [SuppressMessage("Code Analysis", "CA1031:Do not catch general exception types")]
        protected virtual void ShowTrialScreen()
        {
            if (AppInformation.Features.Expires)
            {
                var trialScreenParameter = GetTrialScreenParameter();
                if (trialScreenParameter == null)
                    throw new NullReferenceException("AppInformation.Features.Expires is true and TrialScreenParameter is null");

                // Negative values also count as expired.
                if (trialScreenParameter.DaysLeft <= 0)
                {
                    var trialOverScreenWindow =
                        new TrialOverScreenWindow(trialScreenParameter, TestTrialOverFirstTimeMode || !Settings.IsExpired)
                        {
                            Title = AppInformation.Title
                        };


                    if (MainWindow != null)
                    {
                        trialOverScreenWindow.Owner = MainWindow;
                        trialOverScreenWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        trialOverScreenWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    trialOverScreenWindow.ShowDialog();
                    // Marked only after the dialog closes, so only the first expired start gets
                    // the first-time variant. Only ArgumentException from Save is caught; other
                    // save errors propagate.
                    Settings.IsExpired = true;
                    try
                    {
                        Settings.Save();
                    }
                    catch (ArgumentException ex)
                    {
                        Log?.Error(ex);
                    }

                    // This is called after IsExpired is saved, so the mark survives even when the
                    // default override shuts the app down.
                    OnTrialExpired();
                }
                else
                {
                    // A running trial clears an earlier expiry mark, so a later expiry counts as
                    // first time again.
                    if (Settings.IsExpired)
                    {
                        try
                        {
                            Settings.IsExpired = false;
                            Settings.Save();
                        }
                        catch (ArgumentException ex)
                        {
                            Log?.Error(ex);
                        }
                    }

                    var trialRunningScreenWindow = new TrialRunningScreenWindow(trialScreenParameter)
                    {
                        Title = AppInformation.Title
                    };

                    if (MainWindow != null)
                    {
                        trialRunningScreenWindow.Owner = MainWindow;
                        trialRunningScreenWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        trialRunningScreenWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    trialRunningScreenWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Creates/sets the main application window and shows it.
        /// </summary>
        protected virtual void ShowMainWindow()
        {
            var mainWindow = CreateMainWindow();
            if (mainWindow == null)
            {
                throw new ApplicationException("MainWindow is null");
            }

            // The handlers are attached before Show so Loaded and ContentRendered cannot be
            // missed. The minimized state and the shutdown mode are also set before Show, so the
            // window opens minimized and closing it ends the app.
            Current.MainWindow = mainWindow;
            mainWindow.Closing += MainWindow_Closing;
            mainWindow.Loaded += MainWindow_Loaded;
            mainWindow.ContentRendered += MainWindow_Rendered;
            if (MinimizedMode)
            {
                Current.MainWindow.WindowState = WindowState.Minimized;
            }

            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();

            Log.Info("MainWindow shown");
        }
        
        /// <summary>
        /// Creates the main window.
        /// </summary>
        /// <returns>new instance of the aplication's main window</returns>
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Initializes the logging mechanism.
        /// </summary>
        /// <param name="appInformation">Instance of <see cref="AppInformation"/>.</param>
        protected virtual void InitializeLogger(AppInformation appInformation)
        {
            if (AppInformation.DebugMode) Log = new Log(appInformation, AbCoreInfo.VersionFormatted, CytaLinLevel.Debug);
            else Log = new Log(appInformation, AbCoreInfo.VersionFormatted, CytaLinLevel.Info);
            Log.Info("Logger initialized");
        }

        /// <summary>
        /// Initializes the telemetry mechansim.
        /// </summary>
        /// <param name="appInformation">Instance of <see cref="AppInformation"/>.</param>
        /// <param name="language">language meta information</param>
        /// <param name="logger">instance of the logger to use with telemetry</param>
        protected virtual void InitializeTelemetry(AppInformation appInformation, LanguageMeta language, ICytaLin logger)
        {
            DrabeRexFacade.Compose(appInformation, language?.CultureInfo, 100, logger);
            Log.Info("Telemetry initialized");
        }

        /// <summary>
        /// Initializes the bug reporter std. mechanism.
        /// </summary>
        [SuppressMessage("Major Code Smell", "S1133:Deprecated code should be removed")]
        protected virtual void InitializeBugReporter()
        {
            // This is equivalent to "not debug mode, or no debugger attached". With -debug and an
            // attached debugger, only XamlDebugMode installs a handler; otherwise exceptions reach
            // the debugger unhandled.
            if ((!AppInformation.DebugMode) || (AppInformation.DebugMode && !Debugger.IsAttached))
            {
                AbBugReporterDefault.SetupExceptionHandling(Current, AbBugReporterDefault.GetDefaultExceptionHandler(HandleException));
                Log.Info("BugReporter initialized");
            }
            else if (AppInformation.XamlDebugMode)
            {
                AbBugReporterDefault.SetupExceptionHandling(Current, new DebugExceptionHandler());
                Log.Info("BugReporter initialized");
            }
        }

        /// <summary>
        /// Initializes the settings.
        /// </summary>
        /// <param name="appInformation">Instance of <see cref="AppInformation"/>.</param>
        protected virtual ISettings InitializeSettings(AppInformation appInformation)
        {
            string settingsPath = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);           
            ISettings settings = new BaseSettings(settingsPath);
            // A missing file, or a Load returning null, falls back to new default settings bound
            // to the same path, so they are saved there on exit.
            if (File.Exists(settingsPath))
            {
                var baseSettings = BaseSettings.Load(settingsPath);
                settings = baseSettings ?? settings;
            }

            return settings;
        }

        /// <summary>
        /// Initializes Language.SelectedLanguage
        /// </summary>
        /// <param name="language">optional param to set language</param>
        /// <param name="logger">optional parameter for an ICytaLin instance</param>
        protected virtual LanguageMeta InitializeLanguage(string language = null, ICytaLin logger = null)
        {
            Language = new Language(language, logger);
            // The MinoDor.* texts of the trial, tip, update and licence screens.
            Language.AddDynamicAssembly(typeof(AbstractApplication).Assembly);

            // This uses the static Log, not the logger parameter.
            Log.Info("Language initialized");
            return Language.SelectedLanguage;
        }

        /// <summary>
        /// Checks for the Lanvenex-Securesign registration
        /// </summary>
        /// <param name="appInformation">Instance of <see cref="AppInformation"/>.</param>
        /// <returns>'true' if Lanvenex-Securesign registration successfull done; 'false' otherwise</returns>
        protected virtual bool CheckLanvenexRegistration(AppInformation appInformation)
        {
            // With the feature off, the check always passes.
            if (!AppInformation.Features.LanvenexRegistration)
            {
                return true;
            }

            return LanvenexRegistration.CheckLanvenexRegistration(appInformation, PrinoTiaFacade.GetUserEmail(), Log);
        }

        /// <summary>
        /// Checks for the non Cleverclean registration
        /// </summary>
        /// <param name="appInformation">Instance of <see cref="AppInformation"/>.</param>
        /// <returns>'true' if registration successfull done; 'false' otherwise</returns>
        protected virtual async Task<bool> CheckRegistration(AppInformation appInformation)
        {
            // The registration type depends on the feature flag. The boolean result decides
            // whether startup continues.
            if(AppInformation.Features.UseOptionalRegistration)
            {
                PrinoTiaFacade.Compose(appInformation, Language.SelectedLanguage.CultureInfo, Log, PrinoTiaTypeEnum.OptionalRegistration, Language);
            }
            else
            {
                PrinoTiaFacade.Compose(appInformation, Language.SelectedLanguage.CultureInfo, Log, PrinoTiaTypeEnum.LiteRegistration, Language);
            }
            
            return await PrinoTiaFacade.StartRegistrationBoolean();
        }

        /// <summary>
        /// Handles unhandled exceptions of this app
        /// </summary>
        /// <param name="ex">thrown exception</param>
        protected virtual async void HandleException(Exception ex)
        {
            Log?.Error("UNHANDLED EXCEPTION: " + ex.ToString());
            await Log?.Flush();
            BugReport report = BugReporter.CreateBugReport(
                AppInformation,
                ex,
                Log?.FetchBufferedLogItems(),
                PrinoTiaFacade.GetUserEmail(),
                PrinoTiaFacade.GetUserId(),
                Language?.SelectedLanguage?.LanguageName
            );
            await BugReporter.ShowBugReporterPopup(report, Log);
        }

        /// <summary>
        /// Returns a new AppInformation.
        /// </summary>
        /// <returns>An AppInformation</returns>
        public AppInformation GetAppInformation()
        {
            // Each call builds a new instance. Changes made to the static AppInformation, such as
            // debug or test flags, are not included.
            return CreateAppInformation();
        }

        #region ControlledAccess

        /// <summary>
        /// Checks whether providing access to controlled folders is enabled.
        /// </summary>
        /// <returns>'true' if providing access to controlled folders is enabled; 'false' otherwise.</returns>
        protected virtual bool IsAccessToControlledFolderEnabled => false;

        /// <summary>
        /// Provides access to controlled folders.
        /// 
        /// See external spec: https://support.microsoft.com/en-us/topic/allow-or-block-apps-from-accessing-controlled-folders-0d592f98-3ea7-335b-48c4-9d4b112dedb7
        ///
        /// This feature allows an application to temporarily allow it to write in protected folders.
        ///
        /// <remarks>
        /// Note for future implementations: second ControlledFolderAccessAllowedApplications entry for &quot;hashresult:hash:sha256:HASHCODE&quot; are erased on "Mdatp.Reset".
        /// So add executable for controlled file system access only to restart Mdatp at end of your procedure.
        /// </remarks>
        /// </summary>
        protected virtual void ProvideAccessToControlledFolder()
        {
            // This runs only when an override enables it, and only on Windows 11. Errors are
            // logged and never stop the install run.
            if (IsAccessToControlledFolderEnabled
                && WindowsVersionHelper.Version == WindowsVersion.Windows11)
            {
                try
                {
                    var executablesToAdd = ListExecutableForControlledFolderAccess();
                    // A null or empty list leaves the registry untouched.
                    if (executablesToAdd != null && executablesToAdd.Count > 0)
                    {
                        IControlledAccessService service = new RegistryService(Log);
                        service.AllowAccessToControlledFolders(executablesToAdd);
                        Log?.Info("Access to controlled folder performed");
                    }
                    else
                    {
                        Log?.Info("Skipping access to controlled folder: No executables provided");
                    }
                }
                catch (Exception ex)
                {
                    Log?.Error("Error while allowing access to controlled folder", ex);
                }
            }
        }

        /// <summary>
        /// List executables to allow controlled folder accses
        /// </summary>
        /// <returns>List o executables</returns>
        protected virtual IList<string> ListExecutableForControlledFolderAccess()
        {
            var executables = new List<string>();
            // The path of the running executable's main module.
            executables.Add(Path.Combine(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName));

            return executables;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Indicates whether the application was launched for installation tasks.
        /// </summary>
        public static bool InstallMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched for uninstallation tasks.
        /// </summary>
        public static bool UninstallMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched silently.
        /// </summary>
        public static bool SilentMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application window is supposed to be minimized.
        /// </summary>
        public static bool MinimizedMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched per autorun task.
        /// </summary>
        public static bool AutorunMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched in test mode.
        /// </summary>
        public static bool TestMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate a running trial.
        /// </summary>
        public static bool TestTrial15Mode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched in test mode to simulate an expired trial.
        /// </summary>
        public static bool TestTrialOverMode { get; protected set; }

        /// <summary>
        /// Indicates whether the applicaiton was launched in test mode to simulate an first time expired trial.
        /// </summary>
        public static bool TestTrialOverFirstTimeMode { get; protected set; }

        /// <summary>
        /// Indicates whether the applicaiton was launched to test the bug reporter. An exception is thrown without registering a global exception handler.
        /// </summary>
        public static bool BugReporterMode { get; protected set; }

        /// <summary>
        /// Indicates whether the applicaiton was launched to test the registration dialog. An exception is thrown without registering a global exception handler.
        /// </summary>
        public static bool TestRegistrationMode { get; protected set; }

        /// <summary>
        /// Indicates whether the application was launched to be verbose and print additional information to console.
        /// </summary>
        public static bool InfoMode { get; protected set; }

        /// <summary>
        /// Holds the log instance.
        /// </summary>
        public static ICytaLin Log { get; protected set; }

        /// <summary>
        /// Holds the language instance.
        /// </summary>
        public static Language Language { get; protected set; }

        /// <summary>
        /// Holds the app information instance.
        /// </summary>
        public static AppInformation AppInformation { get; protected set; }

        /// <summary>
        /// Holds the settings instance.
        /// </summary>
        public static ISettings Settings { get; protected set; }

        /// <summary>
        /// Shows the application's toast notifications.
        /// </summary>
        public static NotificationManager NotificationManager { get; protected set; }


        // flag used to check if system shutdown occoured.
        [SuppressMessage("Major Code Smell", "S3385:Field-like events should not be virtual", Justification = "Using of virtual field is intended")]
        [SuppressMessage("Style", "IDE1006:Naming Styles")]
        protected bool _sessionEnded = false;
        #endregion
    }
}
