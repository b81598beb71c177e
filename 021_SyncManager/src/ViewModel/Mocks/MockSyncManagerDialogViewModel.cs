/*
 * Dialog view model for design mode. The commands have only getters and no constructor sets them,
 * so they are always null, while Type, Title and Description can be set.
 */
#region

using System.Windows.Input;

using SyncManager.Global.Enums;
using SyncManager.Interfaces.ViewModels;

#endregion

namespace SyncManager.ViewModel.Mocks; 

public class MockSyncManagerDialogViewModel : ISyncManagerDialogViewModel {
    #region Public Properties
    public ICommand ConfirmCommand { get; }
    public ICommand DeclineCommand { get; }
    public ICommand CancelCommand { get; }

    public ICommand CheckBoxCheckedCommand { get; }
    public ICommand CheckBoxUnCheckedCommand { get; }

    public DialogType Type { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    #endregion
}
