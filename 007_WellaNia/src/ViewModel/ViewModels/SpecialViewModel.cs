namespace WellaNia.ViewModel.ViewModels
{
    /// <summary>
    /// DataContext of the developer page (SpecialView); the page has no data of its own.
    /// </summary>
    public class SpecialViewModel
    {
    }
}
