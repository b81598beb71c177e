/*
 * Owns the system tray icon. It builds the icon with a two-item context menu, translates the menu
 * labels when language events fire, and animates the icon from sync status messages. An
 * INotifyAnySyncRunningMessage sets _syncStatus to Error, Ongoing or Done. Error and Ongoing arm a
 * one-shot threading timer whose callback swaps between two icons on the UI dispatcher and re-arms
 * itself for one second later. Done disarms the timer and shows the idle icon. While the main
 * window is hidden or minimized, error messages and manual-job-ended messages also raise
 * notifications through INotificationService. Menu clicks and double-clicks are forwarded to the
 * lifecycle service.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AlbeLix.Commands;
using MinoDor;
using MinoDor.ViewModel.Commands;
using LordaNia;
using CytaLin.Commons.Interfaces;
using Autofac;
using Easy.MessageHub;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using SyncManager.Global.Enums;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.Services;
using SyncManager.View.Views.Notifications;
using System.Threading;
using SyncManager.Messages.Operations;

namespace SyncManager.ViewModel.Services
{
    public class TaskbarNotificationIconService : ITaskbarNotificationIconService, IStartable
    {
        private readonly IMessageHub _messageHub;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _log;
        private readonly IApplicationLifecycleService _applicationLifecycleService;
        private readonly INotificationService _notificationService;
        private readonly LordaNia.Interface.ILanguage _language;

        private TaskbarIcon _trayIcon;

        /// <summary>
        /// Loaded once in the constructor; InvokeAnimation compares IconSource with these instances
        /// by reference to pick the next frame.
        /// </summary>
        private BitmapImage IdleImage;
        private BitmapImage Working_1;
        private BitmapImage Working_2;
        private BitmapImage Error_1;
        private BitmapImage Error_2;

        /// <summary>
        /// Written by the message handler and read by the timer callback on another thread; it
        /// selects which icon pair is alternated.
        /// </summary>
        private SyncStatus _syncStatus;
        private System.Threading.Timer _taskbarAnimationTimer;

        private MenuItem _openApplicationMenuItem;
        private MenuItem _closeApplicationMenuItem;

        public TaskbarNotificationIconService(CytaLin.Commons.Interfaces.ICytaLin log,
                                              IMessageHub messageHub,
                                              LordaNia.Interface.ILanguage language,
                                              INotificationService notificationService,
                                              IApplicationLifecycleService applicationLifecycleService)
        {
            _log = log;
            _applicationLifecycleService = applicationLifecycleService;
            _notificationService = notificationService;
            _language = language;
            // Both events rerun UpdateLanguage, so the labels follow language changes and the end
            // of language initialization.
            _language.LanguageChanged += UpdateLanguage;
            _language.InitializationFinished += UpdateLanguage;

            _messageHub = messageHub;
            // Subscriptions are made in the constructor, so messages are handled as soon as the
            // container creates this service, independent of Start.
            _messageHub.Subscribe<INotifyAnySyncRunningMessage>(SetStatus);
            _messageHub.Subscribe<INotifyManualSyncJobEndedMessage>(ManualSyncJobEnded);

            _openApplicationMenuItem = new MenuItem();
            _openApplicationMenuItem.Click += OpenApplicationMenuItem_Click;

            _closeApplicationMenuItem = new MenuItem();
            _closeApplicationMenuItem.Click += CloseApplicationMenuItem_Click;

            ContextMenu trayContextMenu = new ContextMenu();
            trayContextMenu.Items.Add(_openApplicationMenuItem);
            trayContextMenu.Items.Add(_closeApplicationMenuItem);


            // Right-click opens the context menu; the double-click handler below shows the main
            // window.
            _trayIcon = new TaskbarIcon()
            {
                ContextMenu = trayContextMenu,
                MenuActivation = PopupActivationMode.RightClick,
                PopupActivation = PopupActivationMode.DoubleClick,
                ToolTipText = "SyncManager",
                Visibility = Visibility.Visible,
            };
            _trayIcon.TrayMouseDoubleClick += _taskbarIcon_TrayMouseDoubleClick;

            Error_1 = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-red-light.ico"));
            Error_2 = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-red-dark.ico"));

            IdleImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-idle.ico"));

            Working_1 = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-green-light.ico"));
            Working_2 = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-green-dark.ico"));

            _syncStatus = SyncStatus.Done;
            // This is a new bitmap and not the IdleImage instance. The first animation tick
            // therefore finds no match and sets Error_1 or Working_1.
            _trayIcon.IconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/icon-idle.ico"));
            // An icon created in code (not in XAML) is shown only once it is created explicitly.
            _trayIcon.ForceCreate(false);
            // Created disarmed, with infinite due time and period; StartTrayAnimation arms it and
            // InvokeAnimation re-arms it.
            _taskbarAnimationTimer = new System.Threading.Timer(InvokeAnimation, null, Timeout.Infinite, Timeout.Infinite);
            // Sets the initial menu labels before any language event arrives.
            UpdateLanguage(null);
        }

        private void UpdateLanguage(LordaNia.Model.LanguageMeta? newLanguage)
        {
            _openApplicationMenuItem.Header = _language.GetTranslation("SyncManager", "SyncManager.Tray.Menu.Open");
            _closeApplicationMenuItem.Header = _language.GetTranslation("SyncManager", "SyncManager.Tray.Menu.Close");
        }

        /// <summary>
        /// Timer callback on a pool thread. Each tick toggles the frame: with Ongoing and Working_1
        /// shown it sets Working_2, and the next tick sets Working_1. In the Done state the icon is
        /// left unchanged.
        /// </summary>
        private void InvokeAnimation(object? state)
        {
            // Cancellation and thread-abort exceptions from the dispatcher call are ignored and
            // any other exception is logged; in every case execution reaches the re-arm below.
            try
            {
                if (_syncStatus == SyncStatus.Error)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (_trayIcon.IconSource == Error_1)
                        {
                            _trayIcon.IconSource = Error_2;
                        }
                        else
                        {
                            _trayIcon.IconSource = Error_1;
                        }
                    });
                }
                else if (_syncStatus == SyncStatus.Ongoing)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (_trayIcon.IconSource == Working_1)
                        {
                            _trayIcon.IconSource = Working_2;
                        }
                        else
                        {
                            _trayIcon.IconSource = Working_1;
                        }
                    });
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {

            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                _log.Error("There was an error displaying the tray icon", ex);
            }

            // One-shot re-arm, due in one second with no period, so a tick never overlaps the
            // previous one; this runs whatever the status.
            _taskbarAnimationTimer.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
        }


        private void StartTrayAnimation()
        {
            // A due time of zero fires the first tick immediately; calling this again while
            // already animating just reschedules that tick.
            _taskbarAnimationTimer.Change(0, Timeout.Infinite);
        }

        private void StopTrayAnimation()
        {
            // The timer is disarmed before the idle icon is set, so no new tick is scheduled to
            // follow.
            _taskbarAnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (Application.Current != null)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _trayIcon.IconSource = IdleImage;
                    });
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {

                }
            }
        }

        /// <summary>
        /// Reads MainWindow on the UI thread and shows the success notification only when the
        /// window is not visible or is minimized. A NullReferenceException, for example when there
        /// is no main window, is swallowed.
        /// </summary>
        private void ManualSyncJobEnded(INotifyManualSyncJobEndedMessage obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (Application.Current.MainWindow.Visibility != Visibility.Visible || Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    {
                        _notificationService?.ShowManualSyncJobEnded();
                    }
                }
                catch (NullReferenceException) { }
            });
        }

        /// <summary>
        /// HasError is checked first, so an update with both HasError and IsRunning set shows the
        /// error animation. The notification check uses BeginInvoke, so the publishing thread is
        /// not blocked.
        /// </summary>
        private void SetStatus(INotifyAnySyncRunningMessage update)
        {
            if (update.HasError)
            {
                _syncStatus = SyncStatus.Error;
                StartTrayAnimation();

                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    var mainWindow = Application.Current?.MainWindow;
                    if (mainWindow != null && (mainWindow.Visibility != Visibility.Visible || mainWindow.WindowState == WindowState.Minimized))
                    {
                        _notificationService?.ShowSyncJobError();
                    }
                }));
                return;
            }

            if (update.IsRunning)
            {
                _syncStatus = SyncStatus.Ongoing;
                StartTrayAnimation();
                return;
            }

            _syncStatus = SyncStatus.Done;
            StopTrayAnimation();
        }

        /// <summary>
        /// Empty; setup happens in the constructor.
        /// </summary>
        public void Start()
        {
        }

        #region TrayIcon
        /// <summary>
        /// Uses ForceExit, which bypasses the close-to-tray checks in CanExitApplication.
        /// </summary>
        private void CloseApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _applicationLifecycleService.ForceExit();
        }

        private void OpenApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _applicationLifecycleService.ShowMainWindow();
        }

        private void _taskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            _applicationLifecycleService.ShowMainWindow();
        }

        /// <summary>
        /// Stops the animation, resets the idle icon and then collapses the tray icon.
        /// </summary>
        public void Stop()
        {
            StopTrayAnimation();
            _trayIcon.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
