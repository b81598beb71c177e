/*
 * Empty view model for the initializing page; it adds no members to BaseViewModel.
 */
using AlbeLix.ViewModels;
using PrinoTia.ViewModel.Interfaces.Pages;

namespace PrinoTia.ViewModel.ViewModels.Default.Pages
{
    public class InitializingRegistrationViewModel : BaseViewModel, IInitializingRegistrationViewModel
    {
    }
}
