/*
 * Wraps one sync job; the private setter is used only by the constructor, so the job reference
 * stays fixed after construction.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyNewSyncJobMessage : INotifyNewSyncJobMessage
    {
        public SyncJob SyncJob { get; private set; }

        public NotifyNewSyncJobMessage(SyncJob syncJob)
        {
            SyncJob = syncJob;
        }

    }
}
