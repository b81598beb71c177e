/*
 * Navigation message naming the view SettingsView through a constant property.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowSettingsViewMessage : IShowViewMessage
    {
        public string ViewName { get { return "SettingsView"; } }
    }
}
