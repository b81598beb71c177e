/*
 * Actions on the waiting-for-activation page: Change and Resend.
 */
namespace PrinoTia.ViewModel.Interfaces.Pages
{
  public interface IWaitingForActivationViewModel
  {
    void Change(object obj);
    void Resend(object obj);
  }
}
