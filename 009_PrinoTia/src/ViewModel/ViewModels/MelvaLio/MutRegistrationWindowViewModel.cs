/*
 * MelvaLio window view model; Close only broadcasts CloseRegistration, which the MelvaLio
 * registration view model answers with its offline-registration check.
 */
using PrinoTia.Helper;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.MelvaLio
{
    class MutRegistrationWindowViewModel : IRegistrationWindowViewModel
    {
        IMediator _mediator;

        public MutRegistrationWindowViewModel(IMediator mediator)
        {
            Guard.ThrowIfNull(mediator, nameof(mediator));
            _mediator = mediator;
        }

        public void Close()
        {
            _mediator.NotifyColleagues("CloseRegistration");
        }
    }
}
