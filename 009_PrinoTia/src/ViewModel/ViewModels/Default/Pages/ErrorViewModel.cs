/*
 * Backs the error page used for both soft and fatal errors. It subscribes to the two error tokens
 * when constructed and copies the customer message from a SendActivationLinkResponse argument. Its
 * Try again command returns to online registration, and its other command opens a link.
 */
using System;
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.ViewModels;
using CytaLin.Commons.Interfaces;
using PrinoTia.Model.Registration.Remote.Models;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class ErrorViewModel : BaseViewModel, IErrorViewModel
    {
        private string _customerErrorMessage;
        private readonly IMediator _mediator;
        private readonly ICytaLin _log;
        private string _contactUrl;

        public string CustomerErrorMessage
        {
            get => _customerErrorMessage;
            set => SetProperty(ref _customerErrorMessage, value);
        }

        public string ContactUrl
        {
            get => _contactUrl;
            set => SetProperty(ref _contactUrl, value);
        }

        public ICommand TryAgainCommand { get; set; }

        public ICommand OpenUrlCommand { get; set; }

        public ErrorViewModel(ICytaLin log, IMediator mediator, string contactUrl)
        {
            _mediator = mediator;
            _log = log;
            _contactUrl = contactUrl;

            _mediator.Register("ShowFatalErrorView", FatalErrorView);
            _mediator.Register("ShowSoftErrorView", SoftErrorView);

            TryAgainCommand = new RelayCommand(TryAgain);
            OpenUrlCommand = new RelayCommand(OpenUrl);
        }

        /// <summary>
        /// Ignores any parameter that is not a non-blank string; a failure to launch is logged, not
        /// rethrown.
        /// </summary>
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

        private void TryAgain(object obj)
        {
            _mediator.NotifyColleagues("ShowOnlineRegistrationView");
        }

        private void SoftErrorView(object obj)
        {
            // When the argument is null or of another type, as with the argument-less error
            // notifications, CustomerErrorMessage keeps its previous value.
            if (obj is SendActivationLinkResponse response)
            {
                CustomerErrorMessage = response.CustomerMessage;
            }
        }

        /// <summary>
        /// Same handling as the soft error: only a SendActivationLinkResponse updates the message.
        /// </summary>
        private void FatalErrorView(object obj)
        {
            if (obj is SendActivationLinkResponse response)
            {
                CustomerErrorMessage = response.CustomerMessage;
            }
        }
    }
}
