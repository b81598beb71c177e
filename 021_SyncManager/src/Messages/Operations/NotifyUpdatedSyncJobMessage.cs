/*
 * Holds one sync job in a get-only property; the constructor is the only place it is assigned, so
 * it cannot be replaced.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyUpdatedSyncJobMessage : INotifyUpdatedSyncJobMessage
    {
        public SyncJob SyncJob { get; }

        public NotifyUpdatedSyncJobMessage(SyncJob syncJob)
        {
            SyncJob = syncJob;
        }
    }
}
