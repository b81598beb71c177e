/*
 * Read-only message contract carrying only a status description string.
 */
namespace SyncManager.Interfaces.Messages
{
    public interface IUpdateSyncStatusDescription
    {
        string Description { get; }
    }
}
