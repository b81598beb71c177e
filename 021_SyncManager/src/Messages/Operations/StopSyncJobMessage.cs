/*
 * Names the single sync job concerned in a get-only property, set by the constructor and never
 * reassigned.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class StopSyncJobMessage : IStopSyncJobMessage
    {
        public SyncJob SyncJob { get; }

        public StopSyncJobMessage(SyncJob job)
        {
            SyncJob = job;
        }
    }
}
