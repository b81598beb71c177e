/*
 * Lets the registration window be closed from its view model.
 */
namespace PrinoTia.ViewModel.Interfaces
{
  public interface IRegistrationWindowViewModel
  {
    void Close();
  }
}
