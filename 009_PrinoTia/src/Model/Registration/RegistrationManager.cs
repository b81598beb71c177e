using AlbeLix.Models;
using PrinoTia.Helper;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Models;
using PrinoTia.Model.Providers.Interfaces;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.Model.Registration.Local.Interfaces;
using PrinoTia.Model.Registration.Remote.Enums;
using PrinoTia.Model.Registration.Remote.Interfaces;
using PrinoTia.Model.Registration.Remote.Models;
using CytaLin.Commons.Interfaces;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoTia.Model.Registration
{
    /// <summary>
    /// RegistrationManager contains all functionality to register an user for a given application by
    /// using local and remote services.
    /// </summary>
    public class RegistrationManager : IRegistrationManager
    {
        #region Variables
        private IEmailValidationProvider _emailValidationProvider;
        private ITrialCalculationProvider _trialCalculationProvider;
        private ILocalRegistrationService _localRegistrationService;
        private IRemoteRegistrationService _remoteRegistrationService;

        private ICytaLin _logger;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the registration manager.
        /// </summary>
        /// <param name="remoteRegistrationService">The remote registration service.</param>
        /// <param name="localRegistrationService">The local registration service.</param>
        /// <param name="emailValidationProvider">The email validation provider.</param>
        /// <param name="trialCalculationProvider">The trial calculation provider.</param>
        /// <param name="logger">The logger.</param>
        public RegistrationManager(IRemoteRegistrationService remoteRegistrationService,ILocalRegistrationService localRegistrationService, IEmailValidationProvider emailValidationProvider, ITrialCalculationProvider trialCalculationProvider, ICytaLin logger)
        {
            // The logger is not checked, so a null logger only fails later when
            // StoreUserIfNeccessary logs.
            Guard.ThrowIfNull(remoteRegistrationService, "remoteRegistrationService");
            Guard.ThrowIfNull(localRegistrationService, "localRegistrationService");
            Guard.ThrowIfNull(emailValidationProvider, "emailValidationProvider");
            Guard.ThrowIfNull(trialCalculationProvider, "trialCalculationProvider");

            _logger = logger;
            _remoteRegistrationService = remoteRegistrationService;
            _localRegistrationService = localRegistrationService;
            _emailValidationProvider = emailValidationProvider;
            _trialCalculationProvider = trialCalculationProvider;
        }
        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// This method stores the user data if it is not null.
        /// </summary>
        /// <param name="user">The user data to store.</param>
        private void StoreUserIfNeccessary(User user)
        {
            if (user == null)
            {
                // A null user is normal when RegisterProgramOnline runs without a user argument.
                _logger.Info("Did not try to store user object, was null. Expected behaviour on first run.");
                return;
            }

            try
            {
                // A storage failure is logged and swallowed so that the online registration can
                // still go on.
                _localRegistrationService.SetLocalUser(user);
            }
            catch (Exception ex)
            {
                _logger.Error("Unknown error while storing user object.",ex);
            }
        }

        /// <summary>
        /// This method checks if an activation email was sent for a given application.
        /// </summary>
        /// <param name="appInformation">The application information.</param>
        /// <returns>Unregistered if no registration exists, registered if it is activated, otherwise waiting for activation.</returns>
        private RegistrationStatus CheckIfActivationSent(AppInformation appInformation)
        {
            // A missing local record means no activation mail was requested for this app id and
            // version.
            ProgramRegistration expProgramActivation = _localRegistrationService.GetProgramRegistration(appInformation.AppId, appInformation.Version);
            if (expProgramActivation == null)
                return RegistrationStatus.Unregistered;

            return expProgramActivation.IsActivated ? RegistrationStatus.Registered : RegistrationStatus.WaitingForActivation;
        }

        /// <summary>
        /// This method activates the given application and stores it on the local system.
        /// </summary>
        /// <param name="appInformation">The application information.</param>
        private void ActivateProgram(AppInformation appInformation)
        {
            // Updates the existing record when there is one, otherwise adds a new activated
            // record, so at most one record per app id and version is written here.
            ProgramRegistration progaramActivation = _localRegistrationService.GetProgramRegistration(appInformation.AppId, appInformation.Version);
            if (progaramActivation != null)
            {
                progaramActivation.IsActivated = true;

                _localRegistrationService.UpdateProgramRegistration(progaramActivation);
            }
            else
            {
                var programActivation = new ProgramRegistration(appInformation);
                programActivation.IsActivated = true;

                _localRegistrationService.AddProgramRegistration(programActivation);
            }
        }

        /// <summary>
        /// This method checks several registration informations of a given application.
        /// </summary>
        /// <param name="appInformation">The application information.</param>
        /// <returns>The registration status.</returns>
        private RegistrationStatus CheckExistingProgramRegistrations(AppInformation appInformation)
        {
            // An existing record is marked activated before the version check, so it stays
            // activated even when the result is Unregistered.
            ProgramRegistration expProgramActivation = _localRegistrationService.GetProgramRegistration(appInformation.AppId, appInformation.Version);
            if (expProgramActivation != null)
            {
                expProgramActivation.IsActivated = true;
                _localRegistrationService.UpdateProgramRegistration(expProgramActivation);

                switch (CompareAgainstVersion(expProgramActivation, appInformation))
                {
                    case VersionDifferenceEnums.DifferentMajorVersion:
                        return RegistrationStatus.Unregistered;
                    case VersionDifferenceEnums.DifferentMinorVersion:
                        return RegistrationStatus.Registered;
                    case VersionDifferenceEnums.None:
                        return RegistrationStatus.Registered;
                    default:
                        return RegistrationStatus.Unregistered;
                }
            }
            
            // With no record, an inactive one is stored so that later calls find it.
            ProgramRegistration activateProgram = new ProgramRegistration(appInformation);
            activateProgram.IsActivated = false;

            _localRegistrationService.AddProgramRegistration(activateProgram);

            return RegistrationStatus.Unregistered;
        }

        /// <summary>
        /// This method compares a given program registration against its available version to determine if its a major/miner version.
        /// </summary>
        /// <param name="currentProgramRegistration">The current program registration.</param>
        /// <param name="appInformation">The application information to check against.</param>
        /// <exception cref="System.ArgumentNullException">appInformation</exception>
        /// <returns>The comparison enumeration.</returns>
        private VersionDifferenceEnums CompareAgainstVersion(ProgramRegistration currentProgramRegistration, AppInformation appInformation)
        {
            Guard.ThrowIfNull(appInformation, "appInformation");
            if (currentProgramRegistration != null)
            {
                // Both versions are truncated before subtracting, so the difference is always a
                // whole number and DifferentMinorVersion is never returned: 2.3 against 2.9 gives
                // 0 (None), 2.9 against 3.0 gives 1 (DifferentMajorVersion).
                double versionDifference = Math.Abs(Math.Truncate(currentProgramRegistration.ProgramInformation.Version) - Math.Truncate(appInformation.Version));
                if (versionDifference < 1 && versionDifference > 0)
                {
                    return VersionDifferenceEnums.DifferentMinorVersion;
                }
                if (versionDifference >= 1)
                {
                    return VersionDifferenceEnums.DifferentMajorVersion;
                }
                return VersionDifferenceEnums.None;
            }
            // A missing registration counts as a major difference.
            return VersionDifferenceEnums.DifferentMajorVersion;
        }
        #endregion

        #region Public Methods

        #region IRegistrationManager methods implementation

        /// <summary>
        /// This method registers a program for a given user. It takes several selectively supplied boolean argument to determine if a user got included/unincluded at newsletter campaigns or needs registration.
        /// </summary>
        /// <param name="appInformation">The application information.</param>
        /// <param name="currentCultureInfo">The current culture info.</param>
        /// <param name="cancellationToken">The cancellation token of you task.</param>
        /// <param name="user">The user object. Null if not necessary.</param>
        /// <returns>The registration status.</returns>
        /// <exception cref="System.ArgumentNullException">cancellationToken</exception>
        public async Task<RegistrationStatus> RegisterProgramOnline(AppInformation appInformation, CultureInfo currentCultureInfo, CancellationToken cancellationToken, User user = null)
        {
            Guard.ValidateAppInformation(appInformation);
            Guard.ThrowIfNull(currentCultureInfo, "currentCultureInfo");
            Guard.ThrowIfNull(cancellationToken, "cancellationToken");

            // An e-mail passed in with the user wins over the stored one.
            var email = string.Empty;

            if (user != null && !string.IsNullOrWhiteSpace(user.Email))
            {
                email = user.Email;
            }
            else
            {
                email = _localRegistrationService.GetLocalUserEmail();
            }

            // Order matters: apps that don't need registration are activated locally before any
            // e-mail or remote check is made.
            if (!NeedsRegistration(appInformation))
            {
                ActivateProgram(appInformation);
                return RegistrationStatus.Registered;
            }

            if (GotRegisteredAlready(appInformation))
                return RegistrationStatus.Registered;

            // Stops before storing the user or calling the service when the e-mail fails
            // validation.
            if (!_emailValidationProvider.IsEmailValid(email))
                return RegistrationStatus.Unregistered;

            StoreUserIfNeccessary(user);

            // A status other than Ok falls through to the major-version check below.
            IsUserInNewsletterResponse response = await _remoteRegistrationService.IsUserInNewsletter(email, appInformation, currentCultureInfo, cancellationToken);
            switch (response.UserInNewsletterStatus)
            {
                case UserInNewsletterStatus.Ok:
                    ActivateProgram(appInformation);
                    return RegistrationStatus.Registered;
            }
            if (!_localRegistrationService.IsMajorVersionActivated(appInformation.AppId, appInformation.Version))
            {
                // The same query is sent a second time, and its answer decides between the local
                // checks and waiting.
                IsUserInNewsletterResponse activationResponse = await _remoteRegistrationService.IsUserInNewsletter(email, appInformation, currentCultureInfo, cancellationToken);
                if (activationResponse.UserInNewsletterStatus == UserInNewsletterStatus.Ok)
                {
                    return CheckExistingProgramRegistrations(appInformation);
                }
                if (activationResponse.UserInNewsletterStatus == UserInNewsletterStatus.NotInNewsletter)
                {
                    return CheckIfActivationSent(appInformation);
                }
                
                // Any status other than Ok and NotInNewsletter is reported as waiting for
                // activation.
                return RegistrationStatus.WaitingForActivation;
            }
            return RegistrationStatus.Unregistered;
        }

        /// <summary>
        /// Checks if the given app information needs registration.
        /// </summary>
        /// <param name="appInformation">The application information to check for.</param>
        /// <returns>True, if registration is needed, false otherwise.</returns>
        public bool NeedsRegistration(AppInformation appInformation)
        {
            Guard.ValidateAppInformation(appInformation);
            // LiteRegistration set to true means registration is required.
            return appInformation.Features.LiteRegistration;
        }

        /// <summary>
        /// Checks if program was already registered.
        /// </summary>
        /// <param name="appInformation">The application information to check for.</param>
        /// <returns>True, if program is already activated, false otherwise.</returns>
        public bool GotRegisteredAlready(AppInformation appInformation)
        {
            Guard.ValidateAppInformation(appInformation);
            var programActivation = _localRegistrationService.GetProgramRegistration(appInformation.AppId, appInformation.Version);
            // Counts as registered only if the stored record is activated and its major version,
            // the floor of the version, matches, e.g. 3.1 and 3.7 match but 3.7 and 4.0 don't.
            return programActivation != null && programActivation.IsActivated && Math.Floor(programActivation.ProgramInformation.Version) == Math.Floor(appInformation.Version);
        }

        /// <summary>
        /// Sends an activation link to the given user.
        /// </summary>
        /// <param name="user">The user to get the email.</param>
        /// <param name="appInformation">The application information about the registration.</param>
        /// <param name="cultureInfo">The culture info to check against</param>
        /// <param name="cancellationToken">The cancellation token of you task.</param>
        /// <exception cref="System.ArgumentNullException">user</exception>
        /// <returns>The response status.</returns>
        public async Task<SendActivationLinkResponse> SendActivationLink(User user, AppInformation appInformation, CultureInfo cultureInfo, CancellationToken cancellationToken)
        {
            Guard.ThrowIfNull(user, "user");
            Guard.ValidateAppInformation(appInformation);

            var response = await _remoteRegistrationService.SendActivationLink(user, appInformation, cultureInfo, cancellationToken);
            if (response.ActivationLinkStatus == ActivationLinkStatus.Created)
            {
                // An inactive record is only added when none exists, so an existing activated one
                // is never reset.
                if (_localRegistrationService.GetProgramRegistration(appInformation.AppId,appInformation.Version) == null)
                {
                    var registration = new ProgramRegistration(appInformation);
                    registration.IsActivated = false;
                    _localRegistrationService.AddProgramRegistration(registration);
                }
            }

            // An e-mail returned by the server replaces the one the user entered, and the user is
            // stored whatever the link status was.
            if (!string.IsNullOrWhiteSpace(response.UserEmail)) user.Email = response.UserEmail;
            _localRegistrationService.SetLocalUser(user);
            

            return response;
        }

        /// <summary>
        /// Gets all saved user information.
        /// </summary>
        /// <returns>The user informations.</returns>
        public User GetUser()
        {
            return _localRegistrationService.GetLocalUser();
        }

        /// <summary>
        /// Registers the program offline if the user was already verified.
        /// </summary>
        /// <param name="appInformation">The application information.</param>
        public void RegisterProgramOffline(AppInformation appInformation)
        {
            // The record is marked activated and passed to AddProgramRegistration even when it was
            // loaded from storage.
            var existingRegistration = _localRegistrationService.GetProgramRegistration(appInformation.AppId,appInformation.Version);
            if(existingRegistration == null)
                existingRegistration = new ProgramRegistration(appInformation);

            existingRegistration.IsActivated = true;
            _localRegistrationService.AddProgramRegistration(existingRegistration);
        }

        /// <summary>
        /// Determines if a program will end its trialtime.
        /// </summary>
        /// <param name="_appInformation">The application information.</param>
        /// <param name="days">How long is the program on trial.</param>
        /// <returns>The remaining days to end the programs trialtime.</returns>
        public int GetDaysUntilProgramExpires(AppInformation _appInformation, int days = 30)
        {
            // The record may be null when the app was never registered locally; the provider
            // receives it unchanged.
            return _trialCalculationProvider.GetDaysUntilProgramExpires(_localRegistrationService.GetProgramRegistration(_appInformation.AppId,_appInformation.Version), days);
        }
        #endregion

        #endregion

        #endregion
    }
}
