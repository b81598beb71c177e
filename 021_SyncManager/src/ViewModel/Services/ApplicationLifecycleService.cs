/*
 * Decides whether a request to close the main window may go ahead, and hides, shows or closes that
 * window through commands run on the UI dispatcher. When permanent tray syncing is enabled and
 * scheduled jobs exist, it refuses the close at once. A background task then publishes a three-way
 * dialog on the message hub, waits for the user's answer and closes, hides or does nothing. Two
 * flags shared across calls steer the outcome. _waitingForCloseConfirmation refuses further
 * requests while that dialog is open. _isForcedExit, set by ForceExit just before it closes the
 * window, makes CanExitApplication accept every request.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Easy.MessageHub;
using SyncManager.Database;
using SyncManager.Global.Enums;
using SyncManager.Interfaces.Services;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Navigation;
using SyncManager.ViewModel.Commands;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.ViewModel.Services
{
    public class ApplicationLifecycleService : IApplicationLifecycleService, IStartable
    {
        /// <summary>
        /// Result codes that the dialog callbacks put into the TaskCompletionSource; the switch
        /// after the wait maps them to cancel, close or hide.
        /// </summary>
        private const int DialogResultYes = 1;
        private const int DialogResultNo = 2;
        private const int DialogResultCancel = 3;

        private readonly IMessageHub _messageHub;
        private readonly ISettingsViewModel _settingsViewModel;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;
        private readonly IDbService _dbService;
        /// <summary>
        /// Set to true on the worker task just before the dialog is published, and reset in each
        /// branch of the result switch.
        /// </summary>
        private bool _waitingForCloseConfirmation;
        private bool _isForcedExit = false;

        private ICommand _showApplicationCommand;
        private ICommand _minimizeApplicationCommand;
        private ICommand _closeApplicationCommand;

        public ApplicationLifecycleService(IMessageHub messageHub, ISettingsViewModel settingsViewModel, CytaLin.Commons.Interfaces.ICytaLin logger, IDbService dbService)
        {
            _logger = logger;
            _dbService = dbService;
            _messageHub = messageHub;
            _settingsViewModel = settingsViewModel;
            _waitingForCloseConfirmation = false;

            _showApplicationCommand = new MinoDor.ViewModel.Commands.ShowApplicationCommand();
            _minimizeApplicationCommand = new MinimizeApplicationCommand();
            _closeApplicationCommand = new CloseApplicationCommand();
        }

        /// <summary>
        /// Returns true only for a forced exit or when neither tray option applies. In every other
        /// case it returns false at once, and any hide or close happens separately. Example:
        /// CloseToTrayOnClose on and PermanentSyncMinTrayNotification off hides the window and
        /// refuses. Note that the first test reads App.Settings while the others read the settings
        /// view model.
        /// </summary>
        public bool CanExitApplication()
        {
            // If app is forced to quit, overule all checks
            if (_isForcedExit)
                return true;

            // If we are already waiting for a UI confirmation, we need to cancel running exit request.
            // Because the confirmation popup was already closed and the user ignored the appbar icon
            // within the current window
            if (_waitingForCloseConfirmation)
                return false;

            if (App.Settings.CloseToTrayOnClose && !_settingsViewModel.PermanentSyncMinTrayNotification)
            {
                HideMainWindow(false);
                return false;
            }

            if (_settingsViewModel.PermanentSyncMinTrayNotification)
            {
                // The dialog runs on a worker task so this method can return false immediately.
                // The blocking wait below then holds a pool thread and not the UI thread.
                Task.Factory.StartNew(() =>
                {
                    // If every stored job is on demand, or no job exists, the window is closed
                    // without asking.
                    if (!_dbService.GetSyncJobs().Where(p => p.IsOnDemand == false).Any())
                    {
                        _waitingForCloseConfirmation = false;
                        CloseMainWindow();
                        return;
                    }

                    // Captured by the checkbox callbacks, which set it while the dialog is open;
                    // it is read only after the wait returns.
                    bool saveDecision = false;
                    var tcs = new TaskCompletionSource<int>();

                    _waitingForCloseConfirmation = true;

                    // FindResource and the publish run on the UI thread; Invoke returns only after
                    // the message has been published.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _messageHub.Publish<Interfaces.Messages.IShowDialogMessage>(new ShowDialogMessage(
                            DialogType.AccentToNeutralForeitem,
                            (string)Application.Current.FindResource("SyncManager.Dialog.Request.ClosingAppWhenPermanentJobExists.Title"),
                            (string)Application.Current.FindResource("SyncManager.Dialog.Request.ClosingAppWhenPermanentJobExists.Description"),
                            new DialogConfirmAction(() => { tcs.SetResult(DialogResultYes); }),
                            new DialogDeclineAction(() => { tcs.SetResult(DialogResultNo); }),
                            new DialogCancelAction(() => { tcs.SetResult(DialogResultCancel); }),
                            new DialogCheckBoxCheckedAction(() => { saveDecision = true; }),
                            new DialogCheckBoxUnCheckedAction(() => { saveDecision = false; }),
                            "CloseAppWarning"
                            ));
                    });

                    // Restores and activates the main window so the user can see and answer the
                    // dialog, even if the app was hidden in the tray.
                    BringToFront();

                    // Blocks the worker thread until the confirm, decline or cancel callback sets
                    // a result; if none of them ever runs, the wait does not end.
                    tcs.Task.Wait(); // Wait until UI interaction is complete
                    switch (tcs.Task.Result)
                    {
                        case DialogResultCancel:
                            {
                                _waitingForCloseConfirmation = false;
                                return;
                            }
                        // No: the window closes anyway. When the checkbox was ticked, both tray
                        // options are switched off in the settings view model first.
                        case DialogResultNo:
                            {
                                _waitingForCloseConfirmation = false;
                                if (saveDecision)
                                {
                                    _settingsViewModel.CloseToTrayOnClose = false;
                                    _settingsViewModel.PermanentSyncMinTrayNotification = false;
                                }
                                CloseMainWindow();
                                return;
                            }
                        // Yes: the app keeps running hidden. When the checkbox was ticked, it
                        // switches to plain close-to-tray and raises change notifications for both
                        // properties.
                        case DialogResultYes:
                            {
                                _waitingForCloseConfirmation = false;
                                HideMainWindow(false);
                                if (saveDecision)
                                {
                                    _settingsViewModel.CloseToTrayOnClose = true;
                                    _settingsViewModel.PermanentSyncMinTrayNotification = false;
                                    _settingsViewModel.InvokePropertyChangedFromExtern(nameof(_settingsViewModel.CloseToTrayOnClose));
                                    _settingsViewModel.InvokePropertyChangedFromExtern(nameof(_settingsViewModel.PermanentSyncMinTrayNotification));
                                }
                                break;
                            }
                    }
                    return;
                });

                // The dialog is answered asynchronously, so this path always refuses the current
                // request.
                return false;
            }

            // Neither tray option is active, so the close is allowed.
            return true;
        }

        /// <summary>
        /// Bring application to the front
        /// </summary>
        private void BringToFront()
        {
            // Both Application.Current and its dispatcher are checked before use; if either is
            // null, nothing happens.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        Application.Current.MainWindow.Visibility = Visibility.Visible;
                        Application.Current.MainWindow.ShowInTaskbar = true;
                        Application.Current.MainWindow.Activate();
                    }
                });
            }
        }

        /// <summary>
        /// The flag must be set before closing, so that CanExitApplication returns true when the
        /// close is checked.
        /// </summary>
        public void ForceExit()
        {
            _isForcedExit = true;
            CloseMainWindow();
        }

        public void CloseMainWindow()
        {
            // Invoke with DispatcherPriority.Send runs ahead of other queued dispatcher work and
            // blocks the caller until it finishes. This lets these window methods be called from
            // worker threads such as the confirmation task.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _closeApplicationCommand?.Execute(this);
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// showInTaskbar is passed as the command parameter; both calls in this class pass false.
        /// </summary>
        public void HideMainWindow(bool showInTaskbar)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _minimizeApplicationCommand?.Execute(showInTaskbar);
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Makes the window visible, puts it back in the taskbar and restores it from the minimized
        /// or hidden state.
        /// </summary>
        public void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.MainWindow.ShowInTaskbar = true;
                Application.Current.MainWindow.Visibility = Visibility.Visible;
                SystemCommands.RestoreWindow(Application.Current.MainWindow);
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Empty; the class is registered as an Autofac IStartable, but its constructor already
        /// does all setup.
        /// </summary>
        public void Start()
        {
        }
    }
}
