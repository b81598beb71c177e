using SyncManager.Interfaces.ViewModels;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// The FAQ view shows static text; it needs no state.
    /// </summary>
    public class FAQViewModel : IFAQViewModel
    {
    }
}
