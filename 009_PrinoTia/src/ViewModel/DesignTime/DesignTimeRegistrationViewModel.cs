/*
 * Inert IRegistrationViewModel implementation. Status queries and registration always complete
 * with Registered, the selected view is always the online registration view, and every Show and
 * Close method does nothing.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.ViewModel.Interfaces;

namespace PrinoTia.ViewModel.DesignTime
{
    public class DesignTimeRegistrationViewModel : IRegistrationViewModel
    {
        public string SelectedView
        {
            get => "OnlineRegistrationView";
            // Assignments are discarded, so the getter keeps returning the same view name.
            set { }
        }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check; nothing in this
        /// class raises it.
        /// </summary>
        public event EventHandler<RegistrationStatus> CloseRegistrationWindowHandler = (a, b) => { };

        public void CloseRegistration()
        {

        }

        public Task<RegistrationStatus> GetRegistrationStatus(CultureInfo cultureInfo)
        {
            return Task.FromResult(RegistrationStatus.Registered);
        }

        public async Task<RegistrationStatus> Register(CultureInfo cultureInfo)
        {
            // The source is completed before it is awaited, so the returned task finishes
            // synchronously with Registered.
            var result = new TaskCompletionSource<RegistrationStatus>();

            result.SetResult(RegistrationStatus.Registered);

            return await result.Task;
        }

        public void SetViewBasedOnRegistrationStatus(RegistrationStatus status)
        {
        }

        public void ShowFatalError(object obj)
        {
        }

        public void ShowOnlineRegistrationView(object obj)
        {
        }

        public void ShowPleaseWaitView(object obj)
        {
        }

        public void ShowSoftError(object obj)
        {
        }

        public void ShowSuccessView(object obj)
        {
        }

        public void ShowUnlockKeyView(object obj)
        {
        }

        public void ShowWaitingForActivation(object obj)
        {
        }

        public void ShowWaitingForActivationView(object obj)
        {
        }
    }
}
