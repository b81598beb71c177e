/*
 * Carries one description string, set in the constructor; null or empty values are stored as
 * given, with no check here.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class UpdateSyncStatusDescription : IUpdateSyncStatusDescription
    {
        public string Description { get; private set; }

        public UpdateSyncStatusDescription(string description)
        {
            Description = description;
        }
    }
}
