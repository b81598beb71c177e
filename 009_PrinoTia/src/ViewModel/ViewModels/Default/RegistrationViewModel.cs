/*
 * Drives the registration dialog's page switching. SelectedView holds the name of the page to show
 * and changes on mediator messages or on the result of an online registration attempt. The
 * constructor subscribes nine message handlers on the shared mediator and starts on the
 * please-wait page. Register asks the registration manager to register online, then maps the
 * returned status to a page, starting activation polling when activation is pending. Closing
 * cancels the token passed to every online call.
 */
using AlbeLix.Models;
using AlbeLix.ViewModels;
using CytaLin.Commons.Interfaces;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoTia.ViewModel.ViewModels.Default
{
    public class RegistrationViewModel : BaseViewModel, IDisposable, IRegistrationViewModel
    {
        /// <summary>
        /// Created once per instance; every RegisterProgramOnline call receives its single token,
        /// so after one cancel, later calls also get a cancelled token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CytaLin.Commons.Interfaces.ICytaLin _logger;
        private IRegistrationManager _registrationManager;
        private AppInformation _appInformation;
        private IMediator _mediator;
        private CancellationToken _cancellationToken;

        private string _selectedView;

        public string SelectedView 
        {
            get { return _selectedView; }
            set { SetProperty(ref _selectedView, value); }
        }

        public RegistrationViewModel(AppInformation appInformation,ICytaLin logger, IMediator mediator, IRegistrationManager registration)
        {
            Helper.Guard.ThrowIfNull(logger, nameof(logger));
            Helper.Guard.ThrowIfNull(registration, nameof(registration));
            Helper.Guard.ThrowIfNull(appInformation, nameof(appInformation));

            _logger = logger;
            _registrationManager = registration;
            _appInformation = appInformation;
            _mediator = mediator;
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            // Message names are plain strings and must match exactly what other colleagues pass to
            // NotifyColleagues.
            _mediator.Register("ShowPleaseWaitView", ShowPleaseWaitView);
            _mediator.Register("ShowWaitingForActivation", ShowWaitingForActivationView);
            _mediator.Register("ShowOnlineRegistrationView", ShowOnlineRegistrationView);
            _mediator.Register("ShowSuccessView", ShowSuccessView);
            _mediator.Register("ShowUnlockKeyView", ShowUnlockKeyView);
            _mediator.Register("ShowFatalErrorView", ShowFatalError);
            _mediator.Register("ShowSoftErrorView", ShowSoftError);
            _mediator.Register("CloseOnlineRegistrationWindow", CloseRegistrationWindow);
            _mediator.Register("CloseRegistration", CloseRegistration);

            // Shows the please-wait page until a registration status is known.
            ShowPleaseWaitView(null);           
        }

        /// <summary>
        /// Mediator handler: cancels pending online calls and tells the polling colleague to stop.
        /// </summary>
        private void CloseRegistration(object obj)
        {
            _cancellationTokenSource.Cancel();
            _mediator.NotifyColleagues("StopPollingForActivation");
        }
        
        private void CloseRegistrationWindow(object obj)
        {
            // Always reports Registered, whatever argument the message carried.
            CloseRegistrationWindowHandler(this, RegistrationStatus.Registered);
        }

        /// <summary>
        /// The empty default handler lets the event be raised even when nothing has subscribed.
        /// </summary>
        public event EventHandler<RegistrationStatus> CloseRegistrationWindowHandler = (a, b) => { };

        /// <summary>
        /// If the manager call throws or is cancelled, the await rethrows before any page change,
        /// so the current page stays.
        /// </summary>
        public virtual async Task<RegistrationStatus> Register(CultureInfo cultureInfo)
        {
            Helper.Guard.ThrowIfNull(cultureInfo, nameof(cultureInfo));

            var status = await _registrationManager.RegisterProgramOnline(_appInformation, cultureInfo,_cancellationToken);

            SetViewBasedOnRegistrationStatus(status);

            return status;
        }

        /// <summary>
        /// Used by Dispose; unlike the mediator handler, it does not send StopPollingForActivation.
        /// </summary>
        public virtual void CloseRegistration()
        {
            _cancellationTokenSource?.Cancel();
        }


        /// <summary>
        /// Example: WaitingForActivation first sends the current user to colleagues, then starts
        /// polling, then shows the waiting page; Unregistered and any unlisted status both show the
        /// online form.
        /// </summary>
        public void SetViewBasedOnRegistrationStatus(RegistrationStatus status)
        {
            switch (status)
            {
                case RegistrationStatus.Registered:
                    ShowSuccessView(null);
                    break;
                case RegistrationStatus.WaitingForActivation:
                    _mediator.NotifyColleagues("RefreshUserInstance", _registrationManager.GetUser());
                    _mediator.NotifyColleagues("StartPollingForActivation");
                    ShowWaitingForActivationView(null);
                    break;
                case RegistrationStatus.Unregistered:
                    ShowOnlineRegistrationView(null);
                    break;
                default:
                    ShowOnlineRegistrationView(null);
                    break;
            }
        }

        /// <summary>
        /// Same online call as Register, but it leaves SelectedView unchanged.
        /// </summary>
        public virtual async Task<RegistrationStatus> GetRegistrationStatus(CultureInfo cultureInfo)
        {
            return await _registrationManager.RegisterProgramOnline(_appInformation, cultureInfo,_cancellationToken);
        }

        /// <summary>
        /// Soft and fatal errors both select the same ErrorView page.
        /// </summary>
        public void ShowSoftError(object obj)
        {
            SelectedView = "ErrorView";
        }

        public void ShowFatalError(object obj)
        {
            SelectedView = "ErrorView";
        }

        public void ShowSuccessView(object obj)
        {
            SelectedView = "SuccessView";
        }

        public void ShowUnlockKeyView(object obj)
        {
            SelectedView = "UnlockKeyView";
        }

        public void ShowPleaseWaitView(object obj)
        {
            SelectedView = "PleaseWaitView";
        }

        public void ShowOnlineRegistrationView(object obj)
        {
            SelectedView = "OnlineRegistrationView";
        }

        public void ShowWaitingForActivationView(object obj)
        {
            SelectedView = "WaitingForActivationView";
        }

        #region IDispossable Implementation
        // To detect redundant calls
        private bool disposedValue = false;
        
        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Once disposedValue is set, later Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Explicit disposal cancels the shared token.
                    CloseRegistration();
                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }

        ~RegistrationViewModel()
        {
            Dispose();
        }
        #endregion
    }
}
