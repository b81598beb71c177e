/*
 * Lists the sync states; None comes first, so a default SyncStatus is None.
 */
namespace SyncManager.Global.Enums
{
    public enum SyncStatus
    {
        None,
        Scan,
        Start,
        Ongoing,
        Idle,
        Cancelled,
        Done,
        Aborted,
        Error,
        Enabled
    }
}
