/*
 * Dialog message contract with the same members as IShowDialogMessage, plus Paths to offer, a
 * SelectedPath and a confirm callback that receives a string.
 */
using SyncManager.Global.Enums;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.Interfaces.Messages
{
    public interface IShowProviderDialogMessage
    {
        DialogType Type { get; set; }
        string Id { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        DialogConfirmAction ConfirmAction { get; set; }
        /// <summary>
        /// Receives the chosen value as its argument, unlike the parameterless ConfirmAction.
        /// </summary>
        DialogConfirmActionWithReturnValue ConfirmActionWithReturnValue { get; set; }
        DialogDeclineAction DeclineAction { get; set; }
        DialogCancelAction CancelAction { get; set; }
        DialogCheckBoxCheckedAction CheckBoxCheckedAction { get; set; }
        DialogCheckBoxUnCheckedAction CheckBoxUnCheckedAction { get; set; }
        string[] Paths { get; set; }
        string SelectedPath { get; set; }
    }
}
