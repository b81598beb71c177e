/*
 * Navigation message naming the view FAQView through a constant property.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowFAQViewMessage : IShowViewMessage
    {
        public string ViewName { get { return "FAQView"; } }
    }
}
