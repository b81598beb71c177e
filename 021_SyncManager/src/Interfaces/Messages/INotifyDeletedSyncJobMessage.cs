/*
 * Carries only the Guid of the deleted job, not a SyncJob.
 */
using System;

namespace SyncManager.Interfaces.Messages
{
    public interface INotifyDeletedSyncJobMessage
    {
        Guid SyncJobId { get; }
    }
}
