/*
 * Scheduling modes for a sync; None is zero and the default.
 */
namespace SyncManager.ViewModel.Vo
{
    #region Using

    #endregion


    public enum Automation
    {
        None,
        Automatic,
        Daily,
        Weekly
    }
 
}
