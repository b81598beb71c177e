/*
 * Read-only message contract carrying a single SyncJob and nothing else.
 */
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface IHandleSyncErrorMessage
    {
        SyncJob SyncJob { get; }
    }
}
