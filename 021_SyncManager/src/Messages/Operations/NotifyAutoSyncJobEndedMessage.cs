/*
 * Holds one sync job in a get-only property, so the reference can be assigned only by the
 * constructor and never replaced.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyAutoSyncJobEndedMessage : INotifyAutoSyncJobEndedMessage
    {
        public SyncJob SyncJob { get; }

        public NotifyAutoSyncJobEndedMessage(SyncJob syncJob)
        {
            SyncJob = syncJob;
        }
    }
}
