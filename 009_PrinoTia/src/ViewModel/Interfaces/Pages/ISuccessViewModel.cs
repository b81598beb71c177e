/*
 * View model of the success page, exposing one command, DoneCommand.
 */
using System.Windows.Input;

namespace PrinoTia.ViewModel.Interfaces.Pages
{
  public interface ISuccessViewModel
  {
    ICommand DoneCommand { get; set; }
  }
}
