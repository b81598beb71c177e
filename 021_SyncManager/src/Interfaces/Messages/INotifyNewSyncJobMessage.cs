/*
 * Read-only message contract carrying the newly created SyncJob to receivers.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.ViewModels;

namespace SyncManager.Interfaces.Messages
{
    public interface INotifyNewSyncJobMessage
    {
        SyncJob SyncJob { get; }
    }
}
