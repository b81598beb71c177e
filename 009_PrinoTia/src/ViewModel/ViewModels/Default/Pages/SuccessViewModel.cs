/*
 * Backs the success page. Its Done command raises CloseOnlineRegistrationWindow with
 * RegistrationStatus.Registered as the notification argument.
 */
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.ViewModels;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class SuccessViewModel : BaseViewModel, ISuccessViewModel
    {
        private readonly IMediator _mediator;

        public ICommand DoneCommand { get; set; }

        public SuccessViewModel(IMediator mediator)
        {
            _mediator = mediator;
            DoneCommand = new RelayCommand(Done);
        }

        private void Done(object obj)
        {
            // The status travels as the mediator argument, so the listener closing the window
            // receives Registered.
            _mediator.NotifyColleagues("CloseOnlineRegistrationWindow", RegistrationStatus.Registered);
        }
    }
}
