/*
 * Unlock key page: entering a code, accepting terms, unlocking, switching to online registration
 * or opening a link.
 */
namespace PrinoTia.ViewModel.Interfaces.Pages
{
  public interface IUnlockKeyViewModel
  {
    void UnlockProgram(object obj);

    void ShowOnlineRegistrationView(object obj);

    void OpenUrl(object obj);

    bool IsUnlockCodeCommandEnabled { get; set; }

    string UnlockCode { get; set; }

    bool TermsAccepted { get; set; }
  }
}
