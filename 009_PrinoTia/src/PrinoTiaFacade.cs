using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using LordaNia.Interface;
using PrinoTia.Helper;
using PrinoTia.Model.Enums;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Models;
using PrinoTia.Model.Providers;
using PrinoTia.Model.Providers.Interfaces;
using PrinoTia.Model.Registration;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.Model.Registration.Local;
using PrinoTia.Model.Registration.Local.Interfaces;
using PrinoTia.Model.Registration.Remote;
using PrinoTia.View.Factories;
using PrinoTia.ViewModel.Factories;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;
using PrinoTia.ViewModel.ViewModels.Default.Pages;

namespace PrinoTia
{
    /// <summary>
    /// Entry point of the registration. Compose builds the registration of one application;
    /// StartRegistration shows the registration window until the program is registered or the
    /// window is closed.
    /// </summary>
    public static class PrinoTiaFacade
    {
        public static string RegistrationToken = "YOUR_REGISTRATION_TOKEN";
        public static string RemoteRegistrationHost = "https://datahub.example/v1";

        private static AppInformation _appInformation;
        private static CultureInfo _cultureInfo;
        private static ICytaLin _logger;
        private static ILanguage _language;
        private static PrinoTiaTypeEnum _registrationType;
        private static IRegistrationManager _registrationManager;
        private static ILocalRegistrationService _localRegistrationService;
        private static ITrialCalculationProvider _trialCalculationProvider;
        private static IEmailValidationProvider _emailValidationProvider;
        private static RemoteRegistrationService _remoteRegistrationService;
        private static RegistrationStatus _registrationStatus;

        /// <summary>
        /// The registration data lies in LocalAppData\CompanyName\AppName.
        /// </summary>
        public static void Compose(AppInformation appInformation, CultureInfo cultureInfo, ICytaLin logger, PrinoTiaTypeEnum registrationType, ILanguage language)
        {
            Guard.ValidateAppInformation(appInformation);

            string folder = Path.Combine(ApplicationPathHelper.GetCompanyLocalAppDataPath(appInformation.CompanyName), appInformation.AppName);
            Compose(appInformation, cultureInfo, logger, registrationType, language, new LocalRegistrationEndpoint(folder), new RegistrationTimeProvider());
        }

        internal static void Compose(AppInformation appInformation, CultureInfo cultureInfo, ICytaLin logger, PrinoTiaTypeEnum registrationType, ILanguage language,
            ILocalRegistrationEndpoint localRegistrationEndpoint, IRegistrationTimeProvider registrationTimeProvider)
        {
            _appInformation = appInformation;
            _cultureInfo = cultureInfo;
            _logger = logger;
            _language = language;
            _registrationType = registrationType;

            _remoteRegistrationService = new RemoteRegistrationService(new RemoteRegistrationEndpoint(RemoteRegistrationHost, RegistrationToken));
            _localRegistrationService = new LocalRegistrationService(localRegistrationEndpoint, registrationTimeProvider);
            _emailValidationProvider = new EmailValidationProvider(logger);
            _trialCalculationProvider = new TrialCalculationProvider(registrationTimeProvider);
            _registrationManager = new RegistrationManager(_remoteRegistrationService, _localRegistrationService, _emailValidationProvider, _trialCalculationProvider, logger);
        }

        /// <summary>
        /// True when the program is registered; the optional registration lets the start go on
        /// without one.
        /// </summary>
        public static async Task<bool> StartRegistrationBoolean()
        {
            await StartRegistration();

            return _registrationStatus == RegistrationStatus.Registered
                   || _registrationManager.GotRegisteredAlready(_appInformation)
                   || _registrationType == PrinoTiaTypeEnum.OptionalRegistration;
        }

        /// <summary>
        /// Asks for the registration status and, unless registered, shows the registration window
        /// on the page for that status until it is closed.
        /// </summary>
        public static async Task StartRegistration()
        {
            var mediator = new ViewModel.Mediator.Mediator();
            IRegistrationViewModel registrationViewModel = RegistrationViewModelFactory.GetNewRegistrationViewModel(_registrationType, _appInformation, _logger, mediator, _registrationManager);

            _registrationStatus = await registrationViewModel.GetRegistrationStatus(_cultureInfo);
            if (_registrationStatus == RegistrationStatus.Registered)
                return;

            ShowRegistrationWindow(mediator, registrationViewModel);
        }

        /// <summary>
        /// Kept apart from StartRegistration, so a registered program starts without loading WPF.
        /// </summary>
        private static void ShowRegistrationWindow(IMediator mediator, IRegistrationViewModel registrationViewModel)
        {
            _language.AddDynamicAssembly(typeof(PrinoTiaFacade).Assembly);

            // The page view models go into the container before the window creates its pages.
            string contactUrl = ApplicationContactHelper.GetContactUrl(ApplicationContactHelper.Dialog.ContactForm, _appInformation, GetUserEmail());
            PrinoTiaVMContainer.Add<IInitializingRegistrationViewModel>(new InitializingRegistrationViewModel());
            PrinoTiaVMContainer.Add<IOnlineRegistrationViewModel>(new OnlineRegistrationViewModel(_registrationManager, _emailValidationProvider, mediator, _logger, _appInformation, _cultureInfo, _language));
            PrinoTiaVMContainer.Add<IWaitingForActivationViewModel>(new WaitingForActivationViewModel(_logger, mediator, _registrationManager, _remoteRegistrationService, contactUrl, _appInformation, _cultureInfo));
            PrinoTiaVMContainer.Add<IUnlockKeyViewModel>(new UnlockKeyViewModel(new UnlockKeyValidationProvider(), mediator, _logger, _registrationManager, _appInformation, _cultureInfo, _language, contactUrl));
            PrinoTiaVMContainer.Add<ISuccessViewModel>(new SuccessViewModel(mediator));
            PrinoTiaVMContainer.Add<IErrorViewModel>(new ErrorViewModel(_logger, mediator, contactUrl));

            Window window = RegistrationWindowFactory.GetNewRegistrationWindowInstance(_registrationType);
            IRegistrationWindowViewModel windowViewModel = RegistrationWindowFactory.GetNewRegistrationWindowViewModel(_registrationType, mediator);
            window.DataContext = registrationViewModel;
            registrationViewModel.CloseRegistrationWindowHandler += (sender, status) =>
            {
                _registrationStatus = status;
                window.Close();
            };
            window.Closed += (sender, args) => windowViewModel.Close();

            registrationViewModel.SetViewBasedOnRegistrationStatus(_registrationStatus);
            window.ShowDialog();
        }

        public static string GetUserEmail()
        {
            return _registrationManager?.GetUser()?.Email;
        }

        /// <summary>
        /// The user's IxnoTec id.
        /// </summary>
        public static string GetUserId()
        {
            return _registrationManager?.GetUser()?.IxnoTec;
        }

        /// <summary>
        /// maxDays minus the whole days since the first launch of this app id and major version,
        /// 0 or less once the trial is over. The first call of a major version records its first
        /// launch.
        /// </summary>
        public static int TrialDaysLeft(int maxDays)
        {
            // Without a composed registration there are no trial days.
            if (_localRegistrationService == null)
                return 0;

            ProgramRegistration registration = _localRegistrationService.GetProgramRegistration(_appInformation.AppId, _appInformation.Version);
            if (registration == null)
            {
                _localRegistrationService.AddProgramRegistration(new ProgramRegistration(_appInformation));
                registration = _localRegistrationService.GetProgramRegistration(_appInformation.AppId, _appInformation.Version);
            }

            // A record that can't be read back gives no trial days, so a failed read never
            // counts as the first day.
            return registration == null ? 0 : _trialCalculationProvider.GetDaysUntilProgramExpires(registration, maxDays);
        }
    }
}
