/*
 * Holds the selected view and subsection names, which the two message-taking methods update.
 */
using SyncManager.Interfaces.Messages;

namespace SyncManager.Interfaces.ViewModels
{
    public interface IMainViewModel
    {
        string SelectedView { get; set; }
        string SelectedSubSection { get; set; }

        void SetView(IShowViewMessage msg);
        void SetSubSection(IShowSubSectionMessage subMsg);
    }
}
