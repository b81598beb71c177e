/*
 * Read-only message contract naming the subsection to display.
 */
namespace SyncManager.Interfaces.Messages
{
    public interface IShowSubSectionMessage
    {
        string SubSectionName { get; }
    }
}
