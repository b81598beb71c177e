/*
 * Read-only message contract with two flags: running state and error state.
 */
namespace SyncManager.Interfaces.Messages
{
    public interface INotifyAnySyncRunningMessage
    {
        bool IsRunning { get; }
        bool HasError { get; }
    }
}
