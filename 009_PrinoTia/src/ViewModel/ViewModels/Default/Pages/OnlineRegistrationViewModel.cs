/*
 * Drives the online registration page. Each change to the name, e-mail or terms fields
 * re-evaluates whether the register command is enabled, and the e-mail is also validated. The
 * command runs an asynchronous registration that reports each outcome through mediator tokens.
 * RegisterProgramOnline is tried first, and only a result other than Registered leads to an
 * activation-link request, whose status picks the soft error, fatal error or
 * waiting-for-activation path. Any exception in that flow is logged and turned into a fatal error
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.Models;
using AlbeLix.ViewModels;
using LordaNia.Interface;
using CytaLin.Commons.Interfaces;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Models;
using PrinoTia.Model.Providers.Interfaces;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.ViewModel.Enums;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class OnlineRegistrationViewModel : BaseViewModel, IOnlineRegistrationViewModel
    {
        private readonly IRegistrationManager _registrationManager;
        private readonly IEmailValidationProvider _emailValidationProvider;
        private readonly IMediator _mediator;
        private readonly ICytaLin _log;
        private readonly AppInformation _appInformation;
        private readonly CultureInfo _cultureInfo;
        private readonly CancellationToken _cancellationToken;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private User _user;
        private readonly ILanguage _language;

        private string _firstName;
        private string _lastName;
        private string _email;
        private string _applicationName;
        private bool _isRequestRegistrationCommandEnabled;
        private bool _termsAccepted;
        public string FirstName
        {
            get => _firstName;
            // Names are not validated; changing them only re-evaluates the command state.
            set
            {
                SetProperty(ref _firstName, value);
                EvaluateStatus();
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                SetProperty(ref _lastName, value);
                EvaluateStatus();
            }
        }

        public string Email
        {
            get => _email;

            set
            {
                // Validation runs before the value is stored, so the error entry for "Email" (the
                // caller member name) is already current when EvaluateStatus reads HasErrors.
                ValidateEmail(value);
                SetProperty(ref _email, value);
                EvaluateStatus();
            }
        }

        /// <summary>
        /// Enabled only when the e-mail is non-blank, the base class reports no errors and the
        /// terms are accepted; for example, a valid address with TermsAccepted false leaves the
        /// command disabled.
        /// </summary>
        private void EvaluateStatus()
        {
            IsRequestRegistrationCommandEnabled =
                !string.IsNullOrWhiteSpace(Email) && !HasErrors && TermsAccepted;
        }



        public string ApplicationName
        {
            get => _applicationName;
            set => SetProperty(ref _applicationName, value);
        }

        public bool IsRequestRegistrationCommandEnabled
        {
            get => _isRequestRegistrationCommandEnabled;
            set => SetProperty(ref _isRequestRegistrationCommandEnabled, value);
        }

        public bool TermsAccepted
        {
            get => _termsAccepted;
            set
            {
                SetProperty(ref _termsAccepted, value);
                EvaluateStatus();
            }
        }

        public ICommand RequestRegistrationCommand { get; set; }

        public ICommand OpenUrlCommand { get; set; }

        public ICommand ShowUnlockKeyViewCommand { get; set; }

        public OnlineRegistrationViewModel(
            IRegistrationManager registrationManager,
            IEmailValidationProvider emailValidationProvider,
            IMediator mediator,
            ICytaLin log,
            AppInformation appInformation,
            CultureInfo cultureInfo,
            ILanguage language
        )
        {
            // The can-execute predicate only reads IsRequestRegistrationCommandEnabled, which
            // EvaluateStatus keeps up to date.
            RequestRegistrationCommand = new RelayCommand(RequestRegistration, x => IsRequestRegistrationCommandEnabled);
            ShowUnlockKeyViewCommand = new RelayCommand(ShowUnlockKeyView);
            OpenUrlCommand = new RelayCommand(OpenUrl);

            ApplicationName = appInformation.Title;
            IsRequestRegistrationCommandEnabled = false;
            // Setting this through the property runs EvaluateStatus once while all fields are
            // still empty, leaving the command disabled.
            TermsAccepted = false;
            _language = language;

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            _log = log;

            _mediator = mediator;
            _registrationManager = registrationManager;

            _user = _registrationManager.GetUser();
            // Prefill runs before _emailValidationProvider is assigned; going through the Email
            // setter here would call ValidateEmail on a null provider.
            PrefillUserInformation(_user);

            _emailValidationProvider = emailValidationProvider;
            _cultureInfo = cultureInfo;
            _appInformation = appInformation;
        }

        private void PrefillUserInformation(User _user)
        {
            // Writes the backing fields directly, so no change notification, validation or command
            // re-evaluation happens; a prefilled e-mail is only validated once the user edits it.
            if (_user == null) return;

            _email = _user.Email;
            _firstName = _user.FirstName;
            _lastName = _user.LastName;
        }

        private void ShowUnlockKeyView(object obj)
        {
            _mediator.NotifyColleagues("ShowUnlockKeyView");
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

        public void RequestRegistration(object obj)
        {
            // Fire-and-forget: the continuation runs only if StartRegistration faults. It logs the
            // exception and raises ShowFatalErrorView without an argument, so ErrorViewModel keeps
            // its previous message.
            StartRegistration().ContinueWith(task =>
            {
                _log.Fatal("Online Registration failed completely", task.Exception);
                _mediator.NotifyColleagues("ShowFatalErrorView");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }


        private async Task StartRegistration()
        {
            // The wait page is requested before any remote call so it stays visible during both
            // requests below.
            _mediator.NotifyColleagues("ShowPleaseWaitView");

            // Reuses the stored user but always overwrites its e-mail and names with the ones
            // typed on this page.
            _user = CreateUserIfNecessary(_user);

            RegistrationStatus status =
                await _registrationManager.RegisterProgramOnline(
                    _appInformation,
                    _cultureInfo,
                    _cancellationToken,
                    _user
                );

            // Registered ends the flow at the success page; every other status falls through to
            // requesting an activation link.
            switch (status)
            {
                case RegistrationStatus.Registered:
                    _mediator.NotifyColleagues("ShowSuccessView");
                    return;
                default:
                    break;
            }

            var response =
                await _registrationManager.SendActivationLink(
                    _user,
                    _appInformation,
                    _cultureInfo,
                    _cancellationToken
                );

            // InvalidInformation is the only status sent as a soft error and Created leads to the
            // waiting-for-activation path. Unknown statuses raise a fatal error with a null
            // argument, which ErrorViewModel ignores when setting its message.
            switch (response.ActivationLinkStatus)
            {
                case Model.Registration.Remote.Enums.ActivationLinkStatus.InvalidInformation:
                    SoftError(response);
                    break;
                case Model.Registration.Remote.Enums.ActivationLinkStatus.InvalidAccessToken:
                    FatalError(response);
                    break;
                case Model.Registration.Remote.Enums.ActivationLinkStatus.TooManyRequests:
                    FatalError(response);
                    break;
                case Model.Registration.Remote.Enums.ActivationLinkStatus.ServerError:
                    FatalError(response);
                    break;
                case Model.Registration.Remote.Enums.ActivationLinkStatus.Created:
                    Success(response);
                    break;
                default:
                    FatalError(null);
                    break;
            }
        }

        private void Success(Model.Registration.Remote.Models.SendActivationLinkResponse response)
        {
            // WaitingForActivationViewModel receives the user through RefreshUserInstance before
            // StartPollingForActivation is raised; this order matters because its polling reads
            // that user's e-mail.
            _mediator.NotifyColleagues("RefreshUserInstance", _user);
            _mediator.NotifyColleagues("ShowWaitingForActivation");
            _mediator.NotifyColleagues("StartPollingForActivation");
        }

        private void SoftError(Model.Registration.Remote.Models.SendActivationLinkResponse response)
        {
            // The response is passed along so the error page can show its CustomerMessage.
            _mediator.NotifyColleagues("ShowSoftErrorView", response);
        }

        private void FatalError(Model.Registration.Remote.Models.SendActivationLinkResponse response)
        {
            _mediator.NotifyColleagues("ShowFatalErrorView", response);
        }

        private User CreateUserIfNecessary(User user)
        {
            // With no stored user, a new User is built from the page fields; the assignments below
            // then write the same values again.
            if (user == null)
            {
                user = new User()
                {
                    Email = Email,
                    FirstName = FirstName,
                    LastName = LastName
                };
            }

            // The e-mail and names typed on this page win over the stored ones.
            if (string.IsNullOrWhiteSpace(user.Email) ||
                !string.Equals(Email, user.Email)
            ) user.Email = Email;
            user.FirstName = FirstName;
            user.LastName = LastName;

            return user;
        }

        private bool ValidateEmail(string value, [CallerMemberName] string propertyName = null)
        {
            // propertyName comes from CallerMemberName, so when called from the Email setter it is
            // "Email"; an empty name throws.
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();
            // Any earlier error for the property is cleared first, so at most one message list is
            // kept per property.
            if (PropErrors.ContainsKey(propertyName)) PropErrors.Remove(propertyName);

            var valid = _emailValidationProvider.IsEmailValid(value);
            if (!valid)
            {
                PropErrors.Add(propertyName, new List<string>
                {
                    _language.GetTranslation("PrinoTia", "PrinoTia.ErrorEmail")
                });
                InvokeErrorsChanged(propertyName);
                return false;
            }

            // ErrorsChanged is raised on both outcomes, so a view showing an old error also
            // refreshes when the value becomes valid.
            InvokeErrorsChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Same pattern as ValidateEmail for a boolean: false records the translated terms error
        /// under the caller's property name, true clears it, and both raise ErrorsChanged.
        /// </summary>
        private bool ValidateTerms(bool value, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();
            if (PropErrors.ContainsKey(propertyName)) PropErrors.Remove(propertyName);

            var valid = value;
            if (!valid)
            {
                PropErrors.Add(propertyName, new List<string>
                {
                    _language.GetTranslation("PrinoTia", "PrinoTia.ErrorTerms")
                });
                InvokeErrorsChanged(propertyName);
                return false;
            }

            InvokeErrorsChanged(propertyName);
            return true;
        }
    }
}
