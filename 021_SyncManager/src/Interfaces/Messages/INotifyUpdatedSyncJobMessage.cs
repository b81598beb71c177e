/*
 * Read-only message contract carrying the SyncJob after it was changed.
 */
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface INotifyUpdatedSyncJobMessage
    {
        SyncJob SyncJob { get; }
    }
}
