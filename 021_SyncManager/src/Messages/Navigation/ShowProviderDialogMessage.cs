/*
 * Dialog message with the same fields as the plain dialog message, plus a list of paths to offer
 * and a SelectedPath slot. It carries either an ordinary confirm callback or one that returns a
 * value.
 */
using SyncManager.Global.Enums;
using SyncManager.Interfaces.Messages;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.Messages.Navigation
{
    public class ShowProviderDialogMessage : IShowProviderDialogMessage
    {
        public DialogType Type { get; set; }

        public string Id { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public DialogConfirmAction ConfirmAction { get; set; }
        public DialogConfirmActionWithReturnValue ConfirmActionWithReturnValue { get; set; }
        public DialogDeclineAction DeclineAction { get; set; }
        public DialogCancelAction CancelAction { get; set; }
        public DialogCheckBoxCheckedAction CheckBoxCheckedAction { get; set; }
        public DialogCheckBoxUnCheckedAction CheckBoxUnCheckedAction { get; set; }

        public string[] Paths { get; set; }

        /// <summary>
        /// No constructor sets this; it starts null and changes only through the property.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// Sets ConfirmAction and leaves ConfirmActionWithReturnValue null. The paths array is
        /// stored as the same reference, so later changes to it show through.
        /// </summary>
        public ShowProviderDialogMessage(DialogType type, string title, string description, DialogConfirmAction confirmAction, DialogDeclineAction declineAction, string[] paths, DialogCancelAction cancelAction = null, DialogCheckBoxCheckedAction checkBoxCheckedAction = null, DialogCheckBoxUnCheckedAction checkBoxUnCheckedAction = null, string id = null)
        {
            Id = id;
            Type = type;
            Title = title;
            Description = description;
            Paths = paths;
            ConfirmAction = confirmAction;
            DeclineAction = declineAction;
            CancelAction = cancelAction;
            CheckBoxCheckedAction = checkBoxCheckedAction;
            CheckBoxUnCheckedAction = checkBoxUnCheckedAction;
        }

        /// <summary>
        /// Sets ConfirmActionWithReturnValue and leaves ConfirmAction null. The two constructors
        /// differ only in the fourth parameter's delegate type, so a bare null there matches both
        /// and does not compile.
        /// </summary>
        public ShowProviderDialogMessage(DialogType type, string title, string description, DialogConfirmActionWithReturnValue confirmActionWithReturnValue, DialogDeclineAction declineAction, string[] paths, DialogCancelAction cancelAction = null, DialogCheckBoxCheckedAction checkBoxCheckedAction = null, DialogCheckBoxUnCheckedAction checkBoxUnCheckedAction = null, string id = null)
        {
            Id = id;
            Type = type;
            Title = title;
            Description = description;
            Paths = paths;
            ConfirmActionWithReturnValue = confirmActionWithReturnValue;
            DeclineAction = declineAction;
            CancelAction = cancelAction;
            CheckBoxCheckedAction = checkBoxCheckedAction;
            CheckBoxUnCheckedAction = checkBoxUnCheckedAction;
        }
    }
}
