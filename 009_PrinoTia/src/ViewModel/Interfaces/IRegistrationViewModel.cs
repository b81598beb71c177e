/*
 * Main registration view model: it exposes the selected view, registers and queries status for a
 * culture, switches between the page views, and offers an event carrying a RegistrationStatus for
 * closing the window.
 */
using PrinoTia.Model.Registration.Enums;

using System;
using System.Globalization;

using System.Threading.Tasks;

namespace PrinoTia.ViewModel.Interfaces
{
  public interface IRegistrationViewModel
  {
    string SelectedView { get; set; }
    event EventHandler<RegistrationStatus> CloseRegistrationWindowHandler;

    Task<RegistrationStatus> Register(CultureInfo cultureInfo);

    void CloseRegistration();

    Task<RegistrationStatus> GetRegistrationStatus(CultureInfo cultureInfo);

    void SetViewBasedOnRegistrationStatus(RegistrationStatus status);

    void ShowSoftError(object obj);

    void ShowFatalError(object obj);

    void ShowSuccessView(object obj);

    void ShowUnlockKeyView(object obj);

    void ShowPleaseWaitView(object obj);

    void ShowOnlineRegistrationView(object obj);

    void ShowWaitingForActivationView(object obj);
  }
}
