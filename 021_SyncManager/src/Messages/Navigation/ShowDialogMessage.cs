/*
 * Message carrying what a dialog needs: its type, an optional id, a title, a description, and
 * callbacks for confirm, decline, cancel and the two checkbox states.
 */
using SyncManager.Global.Enums;
using SyncManager.Interfaces.Messages;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.Messages.Navigation
{
    public class ShowDialogMessage : IShowDialogMessage
    {
        public DialogType Type { get; set; }

        public string Id { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public DialogConfirmAction ConfirmAction { get; set; }
        public DialogDeclineAction DeclineAction { get; set; }
        public DialogCancelAction CancelAction { get; set; }
        public DialogCheckBoxCheckedAction CheckBoxCheckedAction { get; set; }
        public DialogCheckBoxUnCheckedAction CheckBoxUnCheckedAction { get; set; }

        /// <summary>
        /// The confirm and decline callbacks are positional. The cancel callback, both checkbox
        /// callbacks and the id default to null, so receivers get null for any that are left out.
        /// All properties stay settable after construction.
        /// </summary>
        public ShowDialogMessage(DialogType type, string title, string description, DialogConfirmAction confirmAction, DialogDeclineAction declineAction, DialogCancelAction cancelAction = null, DialogCheckBoxCheckedAction checkBoxCheckedAction = null, DialogCheckBoxUnCheckedAction checkBoxUnCheckedAction = null, string id = null)
        {
            Id = id;
            Type = type;
            Title = title;
            Description = description;
            ConfirmAction = confirmAction;
            DeclineAction = declineAction;
            CancelAction = cancelAction;
            CheckBoxCheckedAction = checkBoxCheckedAction;
            CheckBoxUnCheckedAction = checkBoxUnCheckedAction;
        }
    }
}
