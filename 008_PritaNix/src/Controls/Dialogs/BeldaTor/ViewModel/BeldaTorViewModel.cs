/*
 * Backs a message box dialog as a bindable view model. Settings such as text, caption, buttons,
 * default result, image and window mode are kept in fields. Each setter also raises change
 * notifications for the computed properties that read it: button visibility, default-button flags,
 * title bar visibility and border style. A click reaches ExecuteButtonClickedCommand through
 * ButtonClickedCommandInternal, or through RouteButtonClick when custom content raises
 * ButtonClicked. After optional validation by that content, the click goes on to
 * ButtonClickedCommand, which the host must assign, or the click is dropped. Custom content that
 * supplies its own result command hides all four standard buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.ViewModels;
using PritaNix.Controls.Dialogs.BeldaTor.Commands;
using PritaNix.Controls.Dialogs.BeldaTor.Enums;
using PritaNix.Controls.Dialogs.BeldaTor.Interfaces;

namespace PritaNix.Controls.Dialogs.BeldaTor.ViewModel
{
    public class BeldaTorViewModel : BaseViewModel
    {
        #region Members
        /// <summary>
        /// Null means no explicit default. The OK and Yes default getters then fall back to button
        /// visibility, while No and Cancel are never default.
        /// </summary>
        private MessageBoxResult? _defaultResult = null;
        
        /// <summary>
        /// Set only through CustomMessageBoxContent, whose setter also re-derives the two interface
        /// fields below from it. BorderStyle also reads it to size the dialog around the content.
        /// </summary>
        private UserControl _customMessageBoxContent = null;
        private IBeldaTorResultCommand _customMessageBoxContentButtonClickCommand = null; // is null if no change of buttons is made possible in _customMessageBoxContent
        private IBeldaTorValidationAtButtonClick _customMessageBoxValidationAtButtonClickInterface = null; // is null if no validation is used
        

        /// <summary>
        /// Outer command assigned by the host; BeldaTorWindow assigns one when this object becomes
        /// its DataContext. Every result path ends by executing it, and nothing is delivered while
        /// it is null.
        /// </summary>
        private BeldaTorResultCommand _buttonClickedCommand = null;
        #endregion
        
        #region Properties
        public Visibility BackgroundRectangleVisibility
        {
            get => _backgroundRectangleVisibility;
            set
            {
                _backgroundRectangleVisibility = value;
                InvokePropertyChanged(nameof(BackgroundRectangleVisibility));
            }
        } private Visibility _backgroundRectangleVisibility = Visibility.Visible;
        
        /// <summary>
        /// Sets text of the message box.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                InvokePropertyChanged(nameof(Text));
            }
        } private string _text = null;
        
        /// <summary>
        /// Sets caption of the message box.
        /// </summary>
        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                InvokePropertyChanged(nameof(Caption));
                // ShowTitlebarInternal reads Caption, so a caption change must refresh it as well.
                InvokePropertyChanged(nameof(ShowTitlebarInternal));
            }
        } private string _caption = null;
        
        // Buttons settings
        public MessageBoxButton Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value;
                InvokePropertyChanged(nameof(Buttons));
                // The four visibility properties derive from _buttons, so their bindings are
                // refreshed here.
                InvokePropertyChanged(nameof(IsOkButtonVisible));
                InvokePropertyChanged(nameof(IsCancelButtonVisible));
                InvokePropertyChanged(nameof(IsYesButtonVisible));
                InvokePropertyChanged(nameof(IsNoButtonVisible));
            }
        } private MessageBoxButton _buttons = MessageBoxButton.OK;

        /// <summary>
        /// Sets default result.
        /// If left 'null' it works like Windows OS which first clickable button is default.
        /// </summary>
        public MessageBoxResult? DefaultResult
        {
            get => _defaultResult;
            set
            {
                _defaultResult = value;
                // Only the derived default flags are announced, because each of them compares
                // against _defaultResult.
                InvokePropertyChanged(nameof(IsOkButtonDefault));
                InvokePropertyChanged(nameof(IsYesButtonDefault));
                InvokePropertyChanged(nameof(IsNoButtonDefault));
                InvokePropertyChanged(nameof(IsCancelButtonDefault));
            }
        }
        
        public BeldaTorImage Image
        {
            get => _image;
            set
            {
                _image = value;
                InvokePropertyChanged(nameof(Image));
                // ImageControl is computed from _image, so it is refreshed together with it.
                InvokePropertyChanged(nameof(ImageControl));
            }
        } private BeldaTorImage _image = BeldaTorImage.None;

        public bool IsWindowMode
        {
            get => _isWindowMode;
            set
            {
                _isWindowMode = value;
                InvokePropertyChanged(nameof(IsWindowMode));
                // Window mode selects a different border resource and always hides the title bar,
                // so both derived properties are refreshed.
                InvokePropertyChanged(nameof(BorderStyle));
                InvokePropertyChanged(nameof(ShowTitlebarInternal));
            }
        } private bool _isWindowMode = false;

        public bool EnforceTitlebar
        {
            get => _enforceTitleBar;
            set
            {
                _enforceTitleBar = value;
                InvokePropertyChanged(nameof(EnforceTitlebar));
                InvokePropertyChanged(nameof(ShowTitlebarInternal));
            }
        } private bool _enforceTitleBar = false;

        public bool ShowTitlebarInternal
        {
            get
            {
                // Window mode overrides EnforceTitlebar. Example: with window mode off and nothing
                // enforced, a Caption of "  " gives false and "Save" gives true.
                if (_isWindowMode) // Never shown in window mode
                    return false;

                // Visible if enforced or visible if title text is not empty or not only whitespaces
                return _enforceTitleBar || !string.IsNullOrWhiteSpace(Caption);
            }
        }

        // Close button settings
        public bool IsCloseButtonVisible
        {
            get => _isCloseButtonVisible;
            set
            {
                _isCloseButtonVisible = value;
                InvokePropertyChanged(nameof(IsCloseButtonVisible));
            }
        } private bool _isCloseButtonVisible = true;
        #endregion

        #region Resource visual related informations
        public Style BorderStyle
        {
            get
            {
                // TryFindResource returns null rather than throwing when the key is missing, so
                // the base style can be null.
                var borderStyle = Application.Current.TryFindResource("BeldaTorBorderStyle") as Style;

                if (IsWindowMode) // Window mode used which has less rounded corners.
                    borderStyle = Application.Current.TryFindResource("BeldaTorBorderInWindowModeStyle") as Style;

                if (_customMessageBoxContent != null) // A custom content a user wants to use. The message box has adapt to content width
                {
                    // Measuring with unbounded width and the current ActualHeight puts the
                    // content's natural width into DesiredSize. This measurement runs again, and a
                    // fresh Style is built, on every read of BorderStyle.
                    _customMessageBoxContent.Measure(new Size(double.PositiveInfinity, _customMessageBoxContent.ActualHeight));
                    var size = _customMessageBoxContent.DesiredSize.Width;
                    // A width under 0.001 falls back to 1000, giving MaxWidth 1030. Otherwise, for
                    // example, a control 400 wide gives MaxWidth 430.
                    if (Math.Abs(size) < 0.001)
                        size = 1000;
                    
                    // Create new border style only with MaxWidth setter		
                    var newBorderStyle = new Style
                    {
                        TargetType = typeof(Border),
                        BasedOn = borderStyle
                    };
                    // Widen surround border of message box to fit max size of custom user control plus 30 additional pixels left and right at as extra space
                    newBorderStyle.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, size + 30));
                    // Through BasedOn, the derived style keeps every setter of the chosen resource
                    // style and only adds MaxWidth.
                    borderStyle = newBorderStyle;
                }

                return borderStyle;
            }
        }
        
        /// <summary>
        /// Sets Ok text of the MessageBox.
        /// </summary>
        public string OkText
        {
            get
            {
                // A null or empty override falls back to the application resource, and a missing
                // resource key yields null. Cancel, Yes and No texts follow the same pattern.
                if (!string.IsNullOrEmpty(_okText))
                    return _okText;

                return Application.Current.TryFindResource("PritaNix.Ok") as string;
            }
            set
            {
                _okText = value;
                InvokePropertyChanged(nameof(OkText));
            }
        } private string _okText = null;

        /// <summary>
        /// Sets Cancel text of the MessageBox.
        /// </summary>
        public string CancelText
        {
            get
            {
                if (!string.IsNullOrEmpty(_cancelText))
                    return _cancelText;

                return Application.Current.TryFindResource("PritaNix.Cancel") as string;
            }
            set
            {
                _cancelText = value;
                InvokePropertyChanged(nameof(CancelText));
            }
        } private string _cancelText = null;

        /// <summary>
        /// Sets Yes text of the MessageBox.
        /// </summary>
        public string YesText
        {
            get
            {
                if (!string.IsNullOrEmpty(_yesText))
                    return _yesText;

                return Application.Current.TryFindResource("PritaNix.Yes") as string;
            }
            set
            {
                _yesText = value;
                InvokePropertyChanged(nameof(YesText));
            }
        } private string _yesText = null;

        /// <summary>
        /// Sets No text of the MessageBox.
        /// </summary>
        public string NoText
        {
            get
            {
                if (!string.IsNullOrEmpty(_noText))
                    return _noText;

                return Application.Current.TryFindResource("PritaNix.No") as string;
            }
            set
            {
                _noText = value;
                InvokePropertyChanged(nameof(NoText));
            }
        } private string _noText = null;
        #endregion

        #region Visual Properties
        /// <summary>
        /// Returns Ok button visibility depending on MessageBoxButton type.
        /// </summary>
        public Visibility IsOkButtonVisible => _customMessageBoxContentButtonClickCommand == null && 
                                               (_buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel) ? 
            Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Return Cancel button visibility depending on MessageBoxButton type.
        /// </summary>
        public Visibility IsCancelButtonVisible => _customMessageBoxContentButtonClickCommand == null && 
                                                   (_buttons == MessageBoxButton.YesNoCancel || 
                                                    _buttons == MessageBoxButton.OKCancel) ? 
            Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Return Yes button visibility depending on MessageBoxButton type.
        /// </summary>
        public Visibility IsYesButtonVisible => _customMessageBoxContentButtonClickCommand == null && 
                                                (_buttons == MessageBoxButton.YesNo || 
                                                 _buttons == MessageBoxButton.YesNoCancel) ? 
            Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Return No button visibility depending on MessageBoxButton type.
        /// </summary>
        public Visibility IsNoButtonVisible => _customMessageBoxContentButtonClickCommand == null && 
                                               (_buttons == MessageBoxButton.YesNo || 
                                                _buttons == MessageBoxButton.YesNoCancel) ? 
            Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Returns true if Ok button should be default button.
        /// </summary>
        public bool IsOkButtonDefault
        {
            get
            {
                // With no explicit default, OK is default whenever it is visible: Buttons is OK or
                // OKCancel and no content supplies a result command. Example: OKCancel with
                // DefaultResult null makes OK true and Cancel false.
                if (!_defaultResult.HasValue)
                    return IsOkButtonVisible == Visibility.Visible;

                // An explicit default marks only the matching button, even a hidden one. For
                // example, DefaultResult None makes all four flags false.
                return _defaultResult == MessageBoxResult.OK;
            }
        }

        /// <summary>
        /// Returns true if Yes button should be default button.
        /// </summary>
        public bool IsYesButtonDefault
        {
            get
            {
                // Yes likewise becomes default for YesNo or YesNoCancel. OK and Yes are never
                // visible together, so at most one of the two fallbacks is true.
                if (!_defaultResult.HasValue)
                    return IsYesButtonVisible == Visibility.Visible;
                
                return _defaultResult == MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Returns true if No button should be default button.
        /// </summary>
        public bool IsNoButtonDefault => _defaultResult == MessageBoxResult.No;

        /// <summary>
        /// Returns true if Cancel button should be default button.
        /// </summary>
        public bool IsCancelButtonDefault => _defaultResult == MessageBoxResult.Cancel;

        /// <summary>
        /// Sets own UserControl to replace default content at MessageBoxControl.
        /// It is null if no content is set at start of launching message box.
        /// </summary>
        public UserControl CustomMessageBoxContent
        {
            get => _customMessageBoxContent;
            set
            {
                // Both interface fields are cleared first, so a previous content's command or
                // validator is not kept after a replacement or after setting null.
                _customMessageBoxContent = value;
                _customMessageBoxContentButtonClickCommand = null;
                _customMessageBoxValidationAtButtonClickInterface = null;
                
                if (value != null)
                {
                    // The control is checked before its DataContext, so if both implement the
                    // interface the control wins; the validator below uses the same order.
                    // DataContext is inspected only at assignment, so one set later is not picked
                    // up.
                    if (value is IBeldaTorResultCommand command)
                    {
                        _customMessageBoxContentButtonClickCommand = command;
                    }
                    else if (value.DataContext is IBeldaTorResultCommand dataContextCommand)
                    {
                        _customMessageBoxContentButtonClickCommand = dataContextCommand;
                    }

                    if (_customMessageBoxContentButtonClickCommand != null)
                    {
                        // Clicks raised by the content take the same path as the standard buttons,
                        // through ButtonClickedCommandInternal, so validation still applies to
                        // them.
                        _customMessageBoxContentButtonClickCommand.ButtonClicked += RouteButtonClick;
                    }

                    // Set also optional validation interface
                    if (value is IBeldaTorValidationAtButtonClick interfaceValue)
                    {
                        _customMessageBoxValidationAtButtonClickInterface = interfaceValue;
                    }
                    else if (value.DataContext is IBeldaTorValidationAtButtonClick interfaceDataContext)
                    {
                        _customMessageBoxValidationAtButtonClickInterface = interfaceDataContext;
                    }
                }
                InvokePropertyChanged(nameof(CustomMessageBoxContent));
                InvokePropertyChanged(nameof(IsCustomControlVisible));
                // Standard button visibility depends on whether a result command was found, so all
                // four are refreshed.
                InvokePropertyChanged(nameof(IsOkButtonVisible));
                InvokePropertyChanged(nameof(IsCancelButtonVisible));
                InvokePropertyChanged(nameof(IsYesButtonVisible));
                InvokePropertyChanged(nameof(IsNoButtonVisible));
            }
        }
        
        /// <summary>
        /// Unwraps the result and runs it through the internal command, and with it through the
        /// validation and detaching in ExecuteButtonClickedCommand.
        /// </summary>
        private void RouteButtonClick(object sender, MessageBoxResultArgs args)
        {
            ButtonClickedCommandInternal.Execute(args.Result);
        }

        /// <summary>
        /// Returns true if custom control should be shown. False indicates that there is no custom control available to show.
        /// </summary>
        public bool IsCustomControlVisible
        {
            get
            {
                if (CustomMessageBoxContent != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns image control depending on MessageBoxImage type.
        /// </summary>
        public UserControl ImageControl
        {
            get
            {
                // FindResource throws when a key is missing, unlike the TryFindResource used for
                // the texts. None yields no image control, and any value outside the listed cases
                // falls back to the info image.
                switch (_image)
                {
                    case BeldaTorImage.Ok:
                        return Application.Current.FindResource("OkImage") as UserControl;
                    case BeldaTorImage.Warning:
                        return Application.Current.FindResource("WarningImage") as UserControl;
                    case BeldaTorImage.Error:
                        return Application.Current.FindResource("ErrorImage") as UserControl;
                    case BeldaTorImage.Question:
                        return Application.Current.FindResource("QuestionImage") as UserControl;
                    case BeldaTorImage.Info:
                        return Application.Current.FindResource("InfoImage") as UserControl;
                    case BeldaTorImage.None:
                        return null;
                    default:
                        return Application.Current.FindResource("InfoImage") as UserControl;
                }
            }
        }
        #endregion
        
        #region Relay Commands
        /// <summary>
        /// Closes with a result derived from Buttons and is disabled for YesNo.
        /// </summary>
        public ICommand TitlebarCloseCommand { get; private set; }
        /// <summary>
        /// Entry point for standard button clicks and routed content clicks. It is built without a
        /// predicate, so its CanExecute is always true.
        /// </summary>
        public BeldaTorResultCommand ButtonClickedCommandInternal { get; private set; }
        /// <summary>
        /// BeldaTorWindow assigns a command that stores the result and sets DialogResult.
        /// </summary>
        public BeldaTorResultCommand ButtonClickedCommand
        {
            get => _buttonClickedCommand;
            set
            {
                _buttonClickedCommand = value;
                InvokePropertyChanged(nameof(ButtonClickedCommand));
            }
        }
        #endregion
        
        #region Constructor
        public BeldaTorViewModel()
        {
            ButtonClickedCommandInternal = new BeldaTorResultCommand(ExecuteButtonClickedCommand);
            TitlebarCloseCommand = new RelayCommand(ExecuteTitlebarCloseCommand, CanExecuteTitlebarCloseCommand);
        }
        #endregion

        #region Private methods
        private void ExecuteButtonClickedCommand(MessageBoxResult messageBoxResult)
        {
            // A missing validator allows every result. If the validator returns false, nothing is
            // delivered and the content stays subscribed, so the user can try another answer.
            if (_customMessageBoxValidationAtButtonClickInterface == null ||
                _customMessageBoxValidationAtButtonClickInterface.Validate(messageBoxResult))
            {
                // Without a host command the click is dropped, and the subscription to the content
                // is kept.
                if (ButtonClickedCommand != null)
                {
                    // Detaching before the result is delivered means later ButtonClicked events
                    // from the content no longer reach this view model.
                    if (_customMessageBoxContentButtonClickCommand != null)
                        _customMessageBoxContentButtonClickCommand.ButtonClicked -= RouteButtonClick;
                    
                    ButtonClickedCommand.Execute(messageBoxResult);
                }
            }
            // else action not allowed in ViewModel! User interaction necessary.
        }

        private bool CanExecuteTitlebarCloseCommand(object obj)
        {
            // YesNo has no cancel-like answer, so closing from the title bar is disabled for it;
            // every other button set can close.
            return this.Buttons != MessageBoxButton.YesNo;
        }

        private void ExecuteTitlebarCloseCommand(object o)
        {
            if (ButtonClickedCommand != null)
            {
                if (_customMessageBoxContentButtonClickCommand != null)
                    _customMessageBoxContentButtonClickCommand.ButtonClicked -= RouteButtonClick;
                
                // OK-only dialogs close with OK, while OKCancel and YesNoCancel close with Cancel.
                // Unlike button clicks, this path skips the content's validator.
                var r = this.Buttons == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                ButtonClickedCommand.Execute(r);
            }
        }
        #endregion
    }
}
