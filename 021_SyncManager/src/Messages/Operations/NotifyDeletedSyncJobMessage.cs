/*
 * Identifies a sync job only by its Guid rather than carrying the job object; the id is set once
 * when built.
 */
using System;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyDeletedSyncJobMessage : INotifyDeletedSyncJobMessage
    {
        public Guid SyncJobId { get; private set; }

        public NotifyDeletedSyncJobMessage(Guid id)
        {
            SyncJobId = id;
        }
    }
}
