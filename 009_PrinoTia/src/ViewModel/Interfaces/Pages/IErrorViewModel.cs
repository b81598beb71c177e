/*
 * Error page model exposing the message shown to the customer.
 */
namespace PrinoTia.ViewModel.Interfaces.Pages
{
  public interface IErrorViewModel
  {
    string CustomerErrorMessage { get; set; }
  }
}
