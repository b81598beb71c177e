/*
 * Navigation message whose subsection name is always the fixed string SyncJobSubSection.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowSyncJobSubSectionMessage : IShowSubSectionMessage
    {
        public string SubSectionName { get { return "SyncJobSubSection"; } }
    }
}
