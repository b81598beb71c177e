/*
 * Read-only message contract naming the view to display.
 */
namespace SyncManager.Interfaces.Messages
{
    public interface IShowViewMessage
    {
        string ViewName { get; }
    }
}
