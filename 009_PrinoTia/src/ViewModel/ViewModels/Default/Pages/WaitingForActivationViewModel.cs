/*
 * Backs the page shown after an activation link was sent. Mediator tokens supply the user and
 * start or stop polling. Polling asks the remote service every three seconds whether the user's
 * e-mail is in the newsletter and stops on a definite answer, an error or cancellation, then
 * routes to the success, soft-error or online-registration page. Resending is throttled: each
 * click adds five seconds of lock-out, ended by a one-shot timer while a dispatcher timer counts
 * down the seconds shown.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.Models;
using AlbeLix.ViewModels;
using CytaLin.Commons.Interfaces;
using PrinoTia.Helper;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Models;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.Model.Registration.Remote.Enums;
using PrinoTia.Model.Registration.Remote.Interfaces;
using PrinoTia.Model.Registration.Remote.Models;
using PrinoTia.ViewModel.Enums;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class WaitingForActivationViewModel : BaseViewModel, IWaitingForActivationViewModel
    {
        private const int POLLING_INTERVALL = 3000;
        /// <summary>
        /// Seconds of resend lock-out added per click: the first click locks for 5 s, the third for
        /// 15 s.
        /// </summary>
        private const int RESEND_TARPIT_MULTIPLICANT = 5;

        private readonly ICytaLin _log;
        private readonly IMediator _mediator;
        private readonly IRegistrationManager _registrationManager;
        private readonly System.Timers.Timer _timer;

        private AppInformation _appInformation;
        private CultureInfo _cultureInfo;
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _cancellationTokenSource;
        private User _user;
        private ActivationCancelledReason _activationCancelledReason;
        private readonly IRemoteRegistrationService _remoteRegistrationService;

        private bool _canResend;
        private int _resendClickCounter;
        private int _countDownTimer;
        private string _contactUrl;

        public bool CanResend
        {
            get => _canResend;
            set
            {
                _canResend = value;
                InvokePropertyChanged("CanResend");
            }
        }

        public int CountDownTimer
        {
            get => _countDownTimer;
            set
            {
                _countDownTimer = value;
                InvokePropertyChanged("CountDownTimer");
            }
        }

        public string UserEmail
        {
            // Returns an empty string until a user arrives through RefreshUserInstance; the setter
            // ignores values while there is no user.
            get => _user != null ? _user.Email : string.Empty;
            set
            {
                if (_user == null) return;

                _user.Email = value;
                InvokePropertyChanged("UserEmail");
            }
        }

        public string ContactUrl
        {
            get => _contactUrl;
            set => SetProperty(ref _contactUrl, value);
        }

        public ICommand ChangeCommand { get; set; }
        public ICommand ResendCommand { get; set; }
        public ICommand OpenUrlCommand { get; set; }

        public WaitingForActivationViewModel(
            ICytaLin log,
            IMediator mediator,
            IRegistrationManager registrationManager,
            IRemoteRegistrationService remoteRegistrationService,
            string contactUrl,
            AppInformation appInformation,
            CultureInfo cultureInfo
        )
        {
            _log = log;
            _mediator = mediator;
            _contactUrl = contactUrl;

            _registrationManager = registrationManager;

            _appInformation = appInformation;
            _cultureInfo = cultureInfo;
            _activationCancelledReason = ActivationCancelledReason.None;

            _remoteRegistrationService = remoteRegistrationService;

            // These registrations make this view model the receiver of the user and polling
            // notifications sent by OnlineRegistrationViewModel's success path.
            _mediator.Register("RefreshUserInstance", RefreshUserInstance);
            _mediator.Register("StartPollingForActivation", StartPollingHandler);
            _mediator.Register("StopPollingForActivation", StopPollingHandler);

            CanResend = true;

            // AutoReset false makes the timer fire once per Start; Start is only called in Resend,
            // which sets the real interval first, so the 10000 ms here is replaced before use.
            _timer = new System.Timers.Timer(10000) {AutoReset = false};
            _timer.Elapsed += ReactivateResendButton;

            ChangeCommand = new RelayCommand(Change);
            ResendCommand = new RelayCommand(Resend);
            OpenUrlCommand = new RelayCommand(OpenUrl);
        }

        private void OpenUrl(object obj)
        {
            if (!(obj is string url)) return;
            if (string.IsNullOrWhiteSpace(url)) return;

            try
            {
                InternetHelper.OpenUrl(url);
            }
            catch (Exception e)
            {
                _log.Error("Error while launching url", e);
            }
        }

        private void RefreshUserInstance(object obj)
        {
            // Any argument that is not a User clears the stored user; a property notification is
            // raised only when one was received.
            _user = obj as User;

            if (_user != null)
            {
                InvokePropertyChanged("UserEmail");
            }
        }

        private void StopPollingHandler(object obj)
        {
            StopPolling(null);
        }

        private void StartPollingHandler(object obj)
        {
            StartPolling().ContinueWith(result =>
            {
                _log?.Error(result.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void StopPolling(object obj)
        {
            // Cancelling ends the polling loop; disposing the timer also stops a pending resend
            // re-enable.
            _cancellationTokenSource?.Cancel();
            _timer.Dispose();
        }

        private async Task StartPolling()
        {
            // A fresh token source for each start, so Change and Resend act on the current polling
            // run.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            IsUserInNewsletterResponse newsletterResponse = null;

            // Loops while the answer is NotInNewsletter and nothing is cancelled; for example,
            // three NotInNewsletter answers followed by Ok mean four calls, each followed by a
            // 3000 ms delay.
            do
            {
                try
                {
                    newsletterResponse =
                        await _remoteRegistrationService.IsUserInNewsletter(_user.Email, _appInformation, _cultureInfo,
                            _cancellationToken);

                    // A cancelled delay is caught here and only logged; the loop then exits
                    // through its condition because cancellation was requested.
                    try
                    {
                        await Task.Delay(POLLING_INTERVALL, _cancellationToken);
                    }
                    catch (TaskCanceledException taskEx)
                    {
                        _log.Info("Task got cancelled by user.", taskEx);
                    }
                }
                catch (OperationCanceledException cancelEx) when (_cancellationToken.IsCancellationRequested)
                {
                    // Reached when cancellation interrupts the remote call itself;
                    // newsletterResponse may then be null, which is harmless because the
                    // cancellation check below runs before it is read.
                    _log.Info("Task got cancelled by user.", cancelEx);
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure ends polling and shows the soft error page without an
                    // argument.
                    _log.Error("Error while checking RegistrationStatus", ex);
                    _mediator.NotifyColleagues("ShowSoftErrorView");
                    return;
                }
            } while (newsletterResponse.UserInNewsletterStatus == UserInNewsletterStatus.NotInNewsletter
                     && !_cancellationToken.IsCancellationRequested);

            // Cancellation takes priority over any answer received; each cancel reason leads back
            // to the online registration page.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                switch (_activationCancelledReason)
                {
                    case ActivationCancelledReason.None:
                        _mediator.NotifyColleagues("ShowOnlineRegistrationView");
                        break;
                    case ActivationCancelledReason.ChangeEmailAddress:
                        _mediator.NotifyColleagues("ShowOnlineRegistrationView");
                        return;
                    case ActivationCancelledReason.ResendEmail:
                        _mediator.NotifyColleagues("ShowOnlineRegistrationView");
                        break;
                    case ActivationCancelledReason.Error:
                        _mediator.NotifyColleagues("ShowOnlineRegistrationView");
                        break;
                    default:
                        _mediator.NotifyColleagues("ShowOnlineRegistrationView");
                        break;
                }

                return;
            }

            // NotInNewsletter cannot reach this switch, since the loop exits with it only when
            // cancelled; Ok shows success and the listed failure statuses show the soft error
            // page.
            switch (newsletterResponse.UserInNewsletterStatus)
            {
                case UserInNewsletterStatus.UnexpectedError:
                case UserInNewsletterStatus.AccessTokenMissing:
                case UserInNewsletterStatus.TooManyRequests:
                case UserInNewsletterStatus.ServerError:
                case UserInNewsletterStatus.ServerInMaintenance:
                    _mediator.NotifyColleagues("ShowSoftErrorView");
                    break;
                case UserInNewsletterStatus.Ok:
                    _mediator.NotifyColleagues("ShowSuccessView");
                    break;
            }
        }

        public void Change(object obj)
        {
            // The reason is recorded before cancelling so the polling run sees it when it stops.
            _activationCancelledReason = ActivationCancelledReason.ChangeEmailAddress;
            _cancellationTokenSource.Cancel();
        }

        public void Resend(object obj)
        {
            // The counter is only ever incremented, so each click lengthens the lock-out.
            _resendClickCounter++;

            CanResend = false;

            // The lock-out below starts as soon as this call returns, without waiting for the link
            // request to complete; the polling run's token is passed along.
            _registrationManager.SendActivationLink(
                _user,
                _appInformation,
                _cultureInfo,
                _cancellationToken
            );

            // Interval in milliseconds: the second click gives 2 × 5 × 1000 = 10000 ms before
            // ReactivateResendButton sets CanResend back to true.
            _timer.Interval = _resendClickCounter * RESEND_TARPIT_MULTIPLICANT * 1000;
            _timer.Start();

            DispatcherTimer cdTimer = null;
            // Same length as the timer interval, in seconds; each one-second tick subtracts a
            // second and publishes its Seconds component until zero, for example 9, 8, … 0 after
            // the second click.
            TimeSpan cdTime = TimeSpan.FromSeconds(_resendClickCounter * RESEND_TARPIT_MULTIPLICANT);
            // Ticks run on the application's dispatcher, so CountDownTimer changes on the UI
            // thread.
            cdTimer = new DispatcherTimer(
                new TimeSpan(0, 0, 1),
                DispatcherPriority.Normal,
                delegate
                {
                    cdTime = cdTime.Add(TimeSpan.FromSeconds(-1));
                    CountDownTimer = cdTime.Seconds;
                    if (cdTime == TimeSpan.Zero || CountDownTimer == 0)
                        cdTimer.Stop();
                },
                Application.Current.Dispatcher);
            cdTimer.Start();
        }

        private void ReactivateResendButton(object sender, ElapsedEventArgs e)
        {
            // Raised by the System.Timers.Timer, which without a synchronizing object calls this
            // on a thread-pool thread.
            CanResend = true;
        }
    }
}
