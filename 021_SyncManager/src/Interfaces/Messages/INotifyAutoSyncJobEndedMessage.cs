/*
 * Read-only message contract carrying the SyncJob whose automatic run ended.
 */
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface INotifyAutoSyncJobEndedMessage
    {
        SyncJob SyncJob { get; }
    }
}
