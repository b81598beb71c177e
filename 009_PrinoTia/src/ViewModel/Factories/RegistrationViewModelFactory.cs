/*
 * Maps the edition value to a registration view model and passes all four dependencies through
 * unchanged.
 */
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using PrinoTia.Model.Enums;
using PrinoTia.Model.Interfaces;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;
using PrinoTia.ViewModel.ViewModels.Default;
using PrinoTia.ViewModel.ViewModels.MelvaLio;

namespace PrinoTia.ViewModel.Factories
{
    /// <summary>
    /// Chooses the registration view model by edition. MelvaLio gets the subclass that registers
    /// offline when the dialog closes.
    /// </summary>
    public static class RegistrationViewModelFactory
    {
        public static IRegistrationViewModel GetNewRegistrationViewModel(PrinoTiaTypeEnum registrationType, AppInformation appInformation ,ICytaLin logger, IMediator mediator, IRegistrationManager registration)
        {
            switch (registrationType)
            {
                case PrinoTiaTypeEnum.Default:
                    return new RegistrationViewModel(appInformation, logger, mediator, registration);

                case PrinoTiaTypeEnum.MelvaLio:
                    return new MutRegistrationViewModel(appInformation, logger, mediator, registration); 
            }

            // Values with no case fall back to the default view model, so the result is never
            // null.
            return new RegistrationViewModel(appInformation, logger, mediator, registration);
        }
    }
}
