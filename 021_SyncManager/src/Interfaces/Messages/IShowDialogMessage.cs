/*
 * Message contract describing a dialog: its type, id, title, description and optional callbacks
 * for confirm, decline, cancel and checkbox toggles. Every member is settable, so a sender can
 * fill it property by property.
 */
using SyncManager.Global.Enums;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.Interfaces.Messages
{
    public interface IShowDialogMessage
    {
        DialogType Type { get; set; }
        string Id { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        DialogConfirmAction ConfirmAction { get; set; }
        DialogDeclineAction DeclineAction { get; set; }
        DialogCancelAction CancelAction { get; set; }
        DialogCheckBoxCheckedAction CheckBoxCheckedAction { get; set; }
        DialogCheckBoxUnCheckedAction CheckBoxUnCheckedAction { get; set; }
    }
}
