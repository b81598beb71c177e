/*
 * Carries only two flags, running and error, with no job attached; both are fixed in the
 * constructor and cannot be changed from outside.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class NotifyAnySyncRunningMessage : INotifyAnySyncRunningMessage
    {
        public bool IsRunning { get; private set; }
        public bool HasError { get; private set; }

        public NotifyAnySyncRunningMessage(bool isRunning, bool hasError)
        {
            IsRunning = isRunning;
            HasError = hasError;
        }
    }
}
