/*
 * Implementation of the main view-model interface where the view and subsection are plain settable
 * strings and both setter methods do nothing.
 */
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;

namespace SyncManager.ViewModel.Mocks
{
    public class MockMainViewModel : IMainViewModel
    {
        public string SelectedView { get; set; }
        public string SelectedSubSection { get; set; }

        public void SetSubSection(IShowSubSectionMessage subMsg)
        {
            ;
        }

        public void SetView(IShowViewMessage msg)
        {
            ;
        }
    }
}
