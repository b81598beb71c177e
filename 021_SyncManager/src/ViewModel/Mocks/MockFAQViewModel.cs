/*
 * Empty implementation of the FAQ view-model interface that declares no members.
 */
using SyncManager.Interfaces.ViewModels;

namespace SyncManager.ViewModel.Mocks
{
    public class MockFAQViewModel : IFAQViewModel
    {
    }
}
