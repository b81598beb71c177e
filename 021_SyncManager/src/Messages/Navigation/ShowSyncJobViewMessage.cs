/*
 * Navigation message naming the view SyncJobView through a constant property.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowSyncJobViewMessage : IShowViewMessage
    {
        public string ViewName { get { return "SyncJobView"; } }
    }
}
