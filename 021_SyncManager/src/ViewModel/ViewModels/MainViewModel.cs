/*
 * Keeps the names of the current main view and sub-section, which the navigation messages change,
 * and turns dialog messages from the hub into shown dialogs. Each dialog message gets a fresh view
 * model from the factory, filled with type, title, description and the message's non-null
 * callbacks, then paired with a view chosen by message kind. The dialog work is queued on the
 * dispatcher, so a message published off the UI thread still builds its controls on the
 * dispatcher's thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using PritaNix.Controls.Dialogs.BeldaTor;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Navigation;
using SyncManager.View.Controls.Dialogs;
using SyncManager.ViewModel.Base;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// Switches the main view and the sub-section on the navigation messages, and hosts the dialogs
    /// that are published on the hub: each one gets a new dialog view model and is shown through
    /// BeldaTor.
    /// </summary>
    public class MainViewModel : SyncManagerBaseViewModel, IMainViewModel
    {
        /// <summary>
        /// The dispatcher whose thread builds the dialogs; both dialog handlers post to it and
        /// return at once.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Called once per dialog, so callbacks attached to one view model never fire for a later
        /// dialog.
        /// </summary>
        private readonly Func<ISyncManagerDialogViewModel> _dialogViewModelFactory;
        /// <summary>
        /// The default message names, so the first view matches the dashboard that
        /// NavigationViewModel shows as active before any message arrives.
        /// </summary>
        private string _selectedView = new ShowSyncJobViewMessage().ViewName;
        private string _selectedSubSection = new ShowSyncJobSubSectionMessage().SubSectionName;

        public string SelectedView
        {
            get => _selectedView;
            // SetProperty notifies only when the name differs, so a repeated message raises no
            // PropertyChanged.
            set => SetProperty(ref _selectedView, value);
        }

        public string SelectedSubSection
        {
            get => _selectedSubSection;
            set => SetProperty(ref _selectedSubSection, value);
        }

        public MainViewModel(ICytaLin log, IMessageHub messageHub, Dispatcher dispatcher,
            Func<ISyncManagerDialogViewModel> dialogViewModelFactory) : base(log, messageHub)
        {
            _dispatcher = dispatcher;
            _dialogViewModelFactory = dialogViewModelFactory;
            // Subscribed in the constructor, so messages published before this view model exists
            // are not seen.
            Subscribe<IShowViewMessage>(SetView);
            Subscribe<IShowSubSectionMessage>(SetSubSection);
            Subscribe<IShowDialogMessage>(ShowDialog);
            Subscribe<IShowProviderDialogMessage>(ShowProviderDialog);
        }

        public void SetView(IShowViewMessage msg)
        {
            SelectedView = msg.ViewName;
        }

        public void SetSubSection(IShowSubSectionMessage subMsg)
        {
            SelectedSubSection = subMsg.SubSectionName;
        }

        private void ShowDialog(IShowDialogMessage msg)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = CreateDialogViewModel(msg.Type, msg.Title, msg.Description);
                // Only callbacks that are set get attached; an unset one leaves that dialog event
                // without a handler.
                if (msg.ConfirmAction != null) viewModel.DialogConfirmAction += msg.ConfirmAction;
                if (msg.DeclineAction != null) viewModel.DialogDeclineAction += msg.DeclineAction;
                if (msg.CancelAction != null) viewModel.DialogCancelAction += msg.CancelAction;
                if (msg.CheckBoxCheckedAction != null) viewModel.DialogCheckBoxCheckedAction += msg.CheckBoxCheckedAction;
                if (msg.CheckBoxUnCheckedAction != null) viewModel.DialogCheckBoxUnCheckedAction += msg.CheckBoxUnCheckedAction;
                // A dialog with a checkbox is the question whether closing goes to the tray.
                UserControl view = msg.CheckBoxCheckedAction != null
                    ? new SyncManagerMinToTrayDialog()
                    : new SyncManagerDialog();
                Show(view, viewModel);
            }));
        }

        private void ShowProviderDialog(IShowProviderDialogMessage msg)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = CreateDialogViewModel(msg.Type, msg.Title, msg.Description);
                // The provider dialog also gets the path list and the preselected path, and it may
                // confirm with a return value.
                viewModel.Paths = msg.Paths;
                viewModel.SelectedPath = msg.SelectedPath;
                if (msg.ConfirmAction != null) viewModel.DialogConfirmAction += msg.ConfirmAction;
                if (msg.ConfirmActionWithReturnValue != null) viewModel.DialogConfirmActionWithReturnValue += msg.ConfirmActionWithReturnValue;
                if (msg.DeclineAction != null) viewModel.DialogDeclineAction += msg.DeclineAction;
                if (msg.CancelAction != null) viewModel.DialogCancelAction += msg.CancelAction;
                Show(new SyncManagerProviderSelectionDialog(), viewModel);
            }));
        }

        private SyncManagerDialogViewModel CreateDialogViewModel(Global.Enums.DialogType type, string title, string description)
        {
            // The cast needs the factory to return a SyncManagerDialogViewModel; any other
            // ISyncManagerDialogViewModel throws InvalidCastException here.
            var viewModel = (SyncManagerDialogViewModel)_dialogViewModelFactory();
            viewModel.Type = type;
            viewModel.Title = title;
            viewModel.Description = description;
            return viewModel;
        }

        /// <summary>
        /// The dialog's own buttons decide (its view model reports them to BeldaTor), so the close
        /// button is hidden: every dialog ends through one of its actions.
        /// </summary>
        private void Show(UserControl view, SyncManagerDialogViewModel viewModel)
        {
            view.DataContext = viewModel;
            // When the main window is hidden, e.g. collapsed to the tray by
            // MinimizeApplicationCommand, the dialog gets no owner.
            var owner = Application.Current.MainWindow?.IsVisible == true ? Application.Current.MainWindow : null;
            BeldaTor.ShowDialog(owner, view, viewModel.Title, isCloseButtonVisible: false);
        }
    }
}
