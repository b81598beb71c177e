/*
 * Backs the unlock-key page for registering without the online service. Every change to the code
 * or the terms checkbox re-runs the key check against the application name and updates whether the
 * unlock command may run. Running it registers the program offline inside a task from
 * Task.Factory.StartNew, then shows the success page, or logs and shows a fatal error if that
 * fails. Other commands switch back to online registration and open links.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.Models;
using AlbeLix.ViewModels;
using LordaNia.Interface;
using CytaLin.Commons.Interfaces;
using PrinoTia.Helper;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Providers.Interfaces;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class UnlockKeyViewModel : BaseViewModel, IUnlockKeyViewModel
    {
        private AppInformation _appInformation;
        private CultureInfo _cultureInfo;
        private ICytaLin _log;
        private IMediator _mediator;
        private IUnlockKeyValidationProvider _unlockKeyValidationProvider;
        private IRegistrationManager _registrationManager;
        private string _contactUrl;
        private bool _termsAccepted;

        private string _unlockCode;
        private bool _isUnlockCodeCommandEnabled;
        private readonly ILanguage _language;
        private string _applicationTitle;
        public bool TermsAccepted
        {
            get => _termsAccepted;
            set
            {
                SetProperty(ref _termsAccepted, value);
                EvaluateStatus();
            }
        }

        public string UnlockCode
        {
            get => _unlockCode;
            set
            {
                // Unlike the Email setter in OnlineRegistrationViewModel, the value is stored
                // before it is validated; EvaluateStatus runs last so it sees the updated error
                // state.
                SetProperty(ref _unlockCode, value);
                ValidateUnlockKey(value);
                EvaluateStatus();
            }
        }

        public bool IsUnlockCodeCommandEnabled
        {
            get => _isUnlockCodeCommandEnabled;
            set => SetProperty(ref _isUnlockCodeCommandEnabled, value);
        }

        public string ContactUrl
        {
            get => _contactUrl;
            set => SetProperty(ref _contactUrl, value);
        }

        public string ApplicationTitle
        {
            get => _applicationTitle;
            set => SetProperty(ref _applicationTitle, value);
        }

        public ICommand ShowOnlineRegistrationViewCommand { get; set; }
        public ICommand UnlockCodeCommand { get; set; }
        public ICommand OpenUrlCommand { get; set; }

        public UnlockKeyViewModel(
            IUnlockKeyValidationProvider unlockKeyValidationProvider,
            IMediator mediator,
            ICytaLin log,
            IRegistrationManager registrationManager,
            AppInformation appInformation,
            CultureInfo cultureInfo,
            ILanguage language,
            string contactUrl
        )
        {
            // cultureInfo and contactUrl are not checked, so either may arrive as null; every
            // other dependency throws ArgumentNullException here.
            Guard.ThrowIfNull(unlockKeyValidationProvider, nameof(unlockKeyValidationProvider));
            Guard.ThrowIfNull(mediator, nameof(mediator));
            Guard.ThrowIfNull(log, nameof(log));
            Guard.ThrowIfNull(appInformation, nameof(appInformation));
            Guard.ThrowIfNull(registrationManager, nameof(registrationManager));
            Guard.ThrowIfNull(language, nameof(language));

            // The can-execute predicate reads IsUnlockCodeCommandEnabled, which EvaluateStatus
            // recomputes.
            UnlockCodeCommand = new RelayCommand(UnlockProgram, x => IsUnlockCodeCommandEnabled);
            ShowOnlineRegistrationViewCommand = new RelayCommand(ShowOnlineRegistrationView);
            OpenUrlCommand = new RelayCommand(OpenUrl);

            IsUnlockCodeCommandEnabled = false;

            _language = language;
            _registrationManager = registrationManager;
            _unlockKeyValidationProvider = unlockKeyValidationProvider;
            _mediator = mediator;
            _log = log;
            _appInformation = appInformation;
            _cultureInfo = cultureInfo;
            _contactUrl = contactUrl;

            // Set through the property so bindings are notified, whereas ContactUrl was written to
            // its field directly.
            ApplicationTitle = _appInformation.Title;
        }

        /// <summary>
        /// Only a non-blank string parameter is opened; launch failures are logged and swallowed.
        /// </summary>
        public void OpenUrl(object obj)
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

        public void UnlockProgram(object obj)
        {
            // Fire-and-forget: the continuation runs only when the offline task faults, logging
            // the exception and raising ShowFatalErrorView with no argument.
            StartOfflineRegistration().ContinueWith(task =>
            {
                _log.Fatal("Online Registration failed completely", task.Exception);
                _mediator.NotifyColleagues("ShowFatalErrorView");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private Task StartOfflineRegistration()
        {
            // ShowSuccessView is raised only after RegisterProgramOffline returns; if that call
            // throws, the fault reaches UnlockProgram's continuation instead.
            return Task.Factory.StartNew(() =>
            {
                _registrationManager.RegisterProgramOffline(_appInformation);
                _mediator.NotifyColleagues("ShowSuccessView");
            });
        }

        public void ShowOnlineRegistrationView(object obj)
        {
            // Leaves this page without registering; no state here is reset.
            _mediator.NotifyColleagues("ShowOnlineRegistrationView");
        }

        private void EvaluateStatus()
        {
            // The key is validated again here rather than read from the error list, then combined
            // with HasErrors and TermsAccepted, so toggling the terms also re-runs the key check.
            IsUnlockCodeCommandEnabled = _unlockKeyValidationProvider.ValidateUnlockKey(
                                             _appInformation.AppName,
                                             UnlockCode)
                                         && !HasErrors
                                         && TermsAccepted;
        }

        private bool ValidateUnlockKey(string value, [CallerMemberName] string propertyName = null)
        {
            // propertyName defaults to the caller, "UnlockCode" when called from its setter; an
            // empty name throws ArgumentNullException.
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();
            // Clears any previous error for the property before re-checking, so only the latest
            // result is recorded.
            if (PropErrors.ContainsKey(propertyName)) PropErrors.Remove(propertyName);

            var valid = _unlockKeyValidationProvider.ValidateUnlockKey(_appInformation.AppName, value);
            if (!valid)
            {
                PropErrors.Add(propertyName, new List<string>
                {
                    _language.GetTranslation("PrinoTia", "PrinoTia.ValidateUnlockKey")
                });
                InvokeErrorsChanged(propertyName);
                return false;
            }

            // ErrorsChanged is raised on success too, so a previously shown key error disappears.
            InvokeErrorsChanged(propertyName);
            return true;
        }
    }
}
