/*
 * Window-side view model; closing the window becomes a CloseRegistration mediator message, which
 * registration view models answer by cancelling their work.
 */
using PrinoTia.Helper;
using PrinoTia.ViewModel.Interfaces;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default
{
    public class RegistrationWindowViewModel : IRegistrationWindowViewModel
    {
        IMediator _mediator;

        public RegistrationWindowViewModel(IMediator mediator)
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
