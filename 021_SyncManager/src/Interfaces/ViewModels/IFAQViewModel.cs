namespace SyncManager.Interfaces.ViewModels
{
    /// <summary>
    /// View model of the FAQ view; the questions and answers are static text of the view.
    /// </summary>
    public interface IFAQViewModel
    {
    }
}
