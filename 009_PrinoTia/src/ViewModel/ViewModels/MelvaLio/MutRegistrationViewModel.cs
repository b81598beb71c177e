/*
 * Registration view model variant that, when the dialog closes, registers the program offline if
 * no registration exists yet.
 */
using AlbeLix.Models;
using AlbeLix.ViewModels;
using CytaLin.Commons.Interfaces;
using PrinoTia.Model.Interfaces;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;
using PrinoTia.ViewModel.ViewModels.Default;
using System.Threading;

namespace PrinoTia.ViewModel.ViewModels.MelvaLio
{
    public class MutRegistrationViewModel : RegistrationViewModel
    {
        /// <summary>
        /// These private fields are separate from the base class's fields of the same names.
        /// </summary>
        private IRegistrationManager _registrationManager;
        private ICytaLin _logger;
        private IMediator _mediator;
        private AppInformation _appInformation;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;

        public MutRegistrationViewModel(AppInformation appInformation, ICytaLin logger, IMediator mediator, IRegistrationManager registration) : base(appInformation, logger, mediator, registration)
        {
            _appInformation = appInformation;
            _logger = logger;
            _mediator = mediator;
            _registrationManager = registration;
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            // Adds a second CloseRegistration handler on top of the one the base constructor
            // registered.
            mediator.Register("CloseRegistration", CloseRegistration);
        }

        private void CloseRegistration(object obj)
        {
            // Offline registration happens only when the manager reports no earlier registration.
            if (!_registrationManager.GotRegisteredAlready(_appInformation))
                _registrationManager.RegisterProgramOffline(_appInformation);

            // Resolves to the base parameterless overload, which cancels the base class's token
            // source.
            CloseRegistration();
        }
    }
}
