/*
 * Carries no data; the message's type alone conveys its meaning to receivers.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class StopAllSyncJobsMessage : IStopAllSyncJobsMessage
    {
        public StopAllSyncJobsMessage() { }
    }
}
