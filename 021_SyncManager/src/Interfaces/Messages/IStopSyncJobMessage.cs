/*
 * Read-only message contract carrying the SyncJob that is to be stopped.
 */
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface IStopSyncJobMessage
    {
        SyncJob SyncJob { get; }
    }
}
