/*
 * Wraps a single sync job in a type implementing the sync-error message interface; the job is
 * assigned once, in the constructor.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class HandleUnknownErrorMessage : IHandleSyncErrorMessage
    {
        public SyncJob SyncJob { get; private set; }

        public HandleUnknownErrorMessage(SyncJob job)
        {
            SyncJob = job;
        }
    }
}
