/*
 * Read-only message contract carrying the SyncJob whose manual run ended.
 */
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface INotifyManualSyncJobEndedMessage
    {
        SyncJob SyncJob { get; }
    }
}
