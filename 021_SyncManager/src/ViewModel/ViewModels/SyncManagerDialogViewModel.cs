/*
 * View model for the application's dialogs. It holds the title, the description and an optional
 * list of paths. It recolors a shared border brush according to DialogType, and turns button and
 * checkbox commands into events. Each command raises its own event (confirm, confirm with the
 * selected path, decline, cancel, checked or unchecked) and then raises ButtonClicked with
 * MessageBoxResult.OK, whichever button was used. The IsChecked setter raises only the checkbox
 * events. The confirm commands are created lazily and cached; the decline, cancel and checkbox
 * commands are rebuilt on every read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AlbeLix.Commands;
using PritaNix.Controls.Dialogs.BeldaTor;
using PritaNix.Controls.Dialogs.BeldaTor.Interfaces;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using SyncManager.Global.Enums;
using SyncManager.Interfaces.ViewModels;
using SyncManager.ViewModel.Base;

namespace SyncManager.ViewModel.ViewModels
{
    public class SyncManagerDialogViewModel : SyncManagerBaseViewModel, ISyncManagerDialogViewModel, IBeldaTorResultCommand
    {
        private DialogType _type;
        /// <summary>
        /// Backing field for SelectedPath; ConfirmCommandWithReturnValue reads it when confirming.
        /// </summary>
        private string _selelectedPath;
        private ICommand _confirmCommand = null;
        private ICommand _confirmCommandWithReturnValue = null;
        private ICommand _declineCommand = null;
        private ICommand _cancelCommand = null;
        private ICommand _checkBoxCheckedCommand = null;
        private bool _isChecked = false;
        private ICommand _checkBoxUnCheckedCommand = null;

        public string Title { get; set; }
        public string Description { get; set; }
        public string[] Paths { get; set; }
        /// <summary>
        /// The setter raises no PropertyChanged, so changing it from code does not update bindings.
        /// </summary>
        public string SelectedPath
        {
            get => _selelectedPath;
            set
            {
                _selelectedPath = value;
            }
        }
        /// <summary>
        /// Besides storing the value, the setter rewrites the BeldaTor.Static.Border entry in the
        /// merged BeldaTorBrushes.xaml dictionary, which affects every user of that resource. That
        /// dictionary must be merged into the application resources; otherwise FirstOrDefault
        /// yields null and the indexer assignment throws.
        /// </summary>
        public DialogType Type
        {
            get => _type;
            set
            {
                SetProperty(ref _type, value);

                // update Color Theme
                var border = Application.Current.Resources.MergedDictionaries.FirstOrDefault(p => p.Source != null && p.Source.ToString().Equals(@"pack://application:,,,/SyncManager;component/Resources/Styles/BeldaTorBrushes.xaml"));

                // For example, Destructive maps to Error.Border. Both Foreitem types share one
                // brush, and types not listed keep the previous brush.
                switch (value)
                {
                    case DialogType.AccentToNeutral:
                        {
                            border["BeldaTor.Static.Border"] = Application.Current.FindResource("Warning.Border");
                            break;
                        }
                    case DialogType.Neutral:
                        {
                            border["BeldaTor.Static.Border"] = Application.Current.FindResource("Button.Static.Border");
                            break;
                        }

                    case DialogType.Destructive:
                        {
                            border["BeldaTor.Static.Border"] = Application.Current.FindResource("Error.Border");
                            break;
                        }
                    case DialogType.AccentToNeutralForeitem:
                    case DialogType.DestructiveForeitem:
                        {
                            border["BeldaTor.Static.Border"] = Application.Current.FindResource("TextBox.Static.Foreground");
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Subscribers attach here to react to the user's choice; the commands below raise these
        /// events.
        /// </summary>
        public event DialogConfirmActionWithReturnValue? DialogConfirmActionWithReturnValue;
        public event DialogConfirmAction? DialogConfirmAction;
        public event DialogDeclineAction? DialogDeclineAction;
        public event DialogCancelAction? DialogCancelAction;
        public event DialogCheckBoxCheckedAction? DialogCheckBoxCheckedAction;
        public event DialogCheckBoxUnCheckedAction? DialogCheckBoxUnCheckedAction;
        public event ButtonClicked? ButtonClicked;

        /// <summary>
        /// Built on first read and cached; a value assigned through the setter replaces the cached
        /// command.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                {
                    _confirmCommand = new RelayCommand(o =>
                    {
                        DialogConfirmAction?.Invoke();
                        ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
                    });
                }
                return _confirmCommand;
            }
            set
            {
                SetProperty(ref _confirmCommand, value);
            }
        }

        public ICommand ConfirmCommandWithReturnValue
        {
            get
            {
                if (_confirmCommandWithReturnValue == null)
                {
                    _confirmCommandWithReturnValue = new RelayCommand(o =>
                    {
                        // SelectedPath is null here if nothing set it.
                        DialogConfirmActionWithReturnValue?.Invoke(SelectedPath);
                        ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
                    });
                }
                return _confirmCommandWithReturnValue;
            }
            set
            {
                SetProperty(ref _confirmCommandWithReturnValue, value);
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every read, so a value assigned through the setter is
        /// replaced at the next get.
        /// </summary>
        public ICommand DeclineCommand
        {
            get
            {
                _declineCommand = new RelayCommand(o =>
                {
                    DialogDeclineAction?.Invoke();
                    // Decline and cancel also report MessageBoxResult.OK, so listeners must use
                    // the specific events to tell the outcomes apart.
                    ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));

                });
                return _declineCommand;
            }
            set
            {
                SetProperty(ref _declineCommand, value);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = new RelayCommand(o =>
                {
                    DialogCancelAction?.Invoke();
                    ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
                });

                return _cancelCommand;
            }
            set
            {
                SetProperty(ref _cancelCommand, value);
            }
        }

        /// <summary>
        /// The setter stores the value and raises exactly one checkbox event. It fires even when
        /// the value is unchanged and raises no PropertyChanged.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;

                // Execute command for checked state
                if (value)
                {
                    DialogCheckBoxCheckedAction?.Invoke();
                    return;
                }
                // Execute command for unchecked state
                DialogCheckBoxUnCheckedAction?.Invoke();
            }
        }
        /// <summary>
        /// Like the other rebuilt commands, it also raises ButtonClicked after the checkbox event,
        /// unlike the IsChecked setter.
        /// </summary>
        public ICommand CheckBoxCheckedCommand
        {
            get
            {
                _checkBoxCheckedCommand = new RelayCommand(o =>
                {
                    DialogCheckBoxCheckedAction?.Invoke();
                    ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));

                });

                return _checkBoxCheckedCommand;
            }
            set
            {
                SetProperty(ref _checkBoxCheckedCommand, value);
            }
        }

        public ICommand CheckBoxUnCheckedCommand
        {
            get
            {
                _checkBoxUnCheckedCommand = new RelayCommand(o =>
                {
                    DialogCheckBoxUnCheckedAction?.Invoke();
                    ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
                });

                return _checkBoxUnCheckedCommand;
            }
            set
            {
                SetProperty(ref _checkBoxUnCheckedCommand, value);
            }
        }

        /// <summary>
        /// No dialog state is set here; the caller fills in the properties and subscribes to the
        /// events.
        /// </summary>
        public SyncManagerDialogViewModel(ICytaLin logger, IMessageHub messageHub) : base(logger, messageHub)
        {
        }
    }
}
