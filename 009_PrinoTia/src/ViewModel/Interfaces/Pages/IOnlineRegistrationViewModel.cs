/*
 * Online registration form with name, email, application name and terms acceptance, plus commands
 * to submit the request and open a link.
 */
using System.Windows.Input;

namespace PrinoTia.ViewModel.Interfaces.Pages
{
  public interface IOnlineRegistrationViewModel
  {
    string FirstName { get; set; }

    string LastName { get; set; }

    string Email { get; set; }

    string ApplicationName { get; set; }

    bool IsRequestRegistrationCommandEnabled { get; set; }

    bool TermsAccepted { get; set; }

    void RequestRegistration(object obj);

    ICommand RequestRegistrationCommand { get; set; }

    ICommand OpenUrlCommand { get; set; }
  }
}
