/*
 * Bundles one sync job with a running flag; both values are assigned only in the constructor and
 * can be read but not reassigned from outside.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class CheckAnySyncRunningMessage : ICheckAnySyncRunningMessage
    {
        public SyncJob SyncJob { get; private set; }
        public bool IsRunning { get; private set; }

        public CheckAnySyncRunningMessage(SyncJob job, bool isRunning)
        {
            SyncJob = job;
            IsRunning = isRunning;
        }
    }
}
