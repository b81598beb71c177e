/*
 * Navigation message naming the view SyncJobCreationView through a constant, read-only property.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowSyncJobCreationViewMessage : IShowViewMessage
    {
        public string ViewName { get { return "SyncJobCreationView"; } }
    }
}
