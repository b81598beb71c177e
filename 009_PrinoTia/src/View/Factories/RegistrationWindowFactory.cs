/*
 * Picks the registration window and its matching window view model from an edition value. Both
 * methods switch on the same enum: Default and MelvaLio each get their own window or view model,
 * and any other value gets the Default one. The factory keeps no state, so pairing each window
 * with its view model is up to the caller.
 */
using PrinoTia.Model.Enums;
using PrinoTia.View.Windows;
using PrinoTia.View.Windows.MelvaLio;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;
using PrinoTia.ViewModel.ViewModels.Default;
using PrinoTia.ViewModel.ViewModels.MelvaLio;
using System.Windows;
using System.Windows.Controls;

namespace PrinoTia.View.Factories
{
    public static class RegistrationWindowFactory
    {
        public static Window GetNewRegistrationWindowInstance(PrinoTiaTypeEnum registrationType)
        {
            switch (registrationType)
            {
                case PrinoTiaTypeEnum.Default:
                    return new DefaultRegistrationWindow();

                case PrinoTiaTypeEnum.MelvaLio:
                    return new MutRegistrationWindow();
            }

            // Reached for enum values that have no case above, so an unknown edition gets the
            // default window instead of null.
            return new DefaultRegistrationWindow();
        }

        public static IRegistrationWindowViewModel GetNewRegistrationWindowViewModel(PrinoTiaTypeEnum registrationType, IMediator mediator)
        {
            switch (registrationType)
            {
                case PrinoTiaTypeEnum.Default:
                    return new RegistrationWindowViewModel(mediator);

                case PrinoTiaTypeEnum.MelvaLio:
                    return new MutRegistrationWindowViewModel(mediator); 
            }

            // Same fallback as the window method: unlisted editions get the default window view
            // model.
            return new RegistrationWindowViewModel(mediator);
        }
    }
}
