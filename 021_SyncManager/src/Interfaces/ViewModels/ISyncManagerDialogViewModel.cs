/*
 * Dialog view model contract; its DialogType comes from Global.Enums, not from SyncManager.Model.
 * All five commands are get-only.
 */
using SyncManager.Global.Enums;
using System;
using System.Windows.Input;

namespace SyncManager.Interfaces.ViewModels
{
    public interface ISyncManagerDialogViewModel
    {
        DialogType Type { get; set; }
        string Title { get; set; }
        string Description { get; set; }

        ICommand ConfirmCommand { get; }
        ICommand DeclineCommand { get; }
        ICommand CancelCommand { get; }
        ICommand CheckBoxCheckedCommand { get; }
        ICommand CheckBoxUnCheckedCommand { get; }
    }
}
