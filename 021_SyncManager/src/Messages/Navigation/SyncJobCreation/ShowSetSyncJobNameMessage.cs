/*
 * Sync job creation message whose section name is always the constant SetSyncJobName.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation.SyncJobCreation
{
    public class ShowSetSyncJobNameMessage : IShowSyncJobCreationMessage
    {
        public string CreationSectionName { get { return "SetSyncJobName"; } }
    }
}
