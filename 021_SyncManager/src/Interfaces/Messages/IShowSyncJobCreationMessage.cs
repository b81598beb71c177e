/*
 * Read-only message contract naming the creation section to display.
 */
namespace SyncManager.Interfaces.Messages
{
    public interface IShowSyncJobCreationMessage
    {
        string CreationSectionName { get; }
    }
}
