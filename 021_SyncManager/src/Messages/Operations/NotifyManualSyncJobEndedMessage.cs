/*
 * Holds one sync job in a get-only property, so only the constructor can assign it and the
 * reference is never replaced afterwards.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyManualSyncJobEndedMessage : INotifyManualSyncJobEndedMessage
    {
        public SyncJob SyncJob { get; }

        public NotifyManualSyncJobEndedMessage(SyncJob syncJob)
        {
            SyncJob = syncJob;
        }
    }
}
