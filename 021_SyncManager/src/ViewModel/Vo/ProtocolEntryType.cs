/*
 * Protocol entry kinds: copied items, deleted items and errors.
 */
namespace SyncManager.ViewModel.Vo
{
    #region Using

    #endregion

    public enum ProtocolEntryType
    {
        Copied,
        Deleted,
        Errors
    }
}
