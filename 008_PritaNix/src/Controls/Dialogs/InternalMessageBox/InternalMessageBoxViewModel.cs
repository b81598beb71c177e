/*
 * View model behind the in-window message box. The helper writes the title, text, image, buttons,
 * captions and a close command, and the view binds to these plus several derived properties.
 * TitleVisibility, the four Is...ButtonVisible values and ImageSource are computed from backing
 * fields. The setters that feed them also announce the dependent properties. Clean returns the
 * fields to a hidden default state after a button press.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using AlbeLix.Helper;

namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    public class InternalMessageBoxViewModel : INotifyPropertyChanged
    {
        #region Construtor

        /// <summary>
        /// When DebugHelper.IsDesignTime() is true, the box starts visible with the background
        /// rectangle and title collapsed; at run time it starts hidden.
        /// </summary>
        public InternalMessageBoxViewModel()
        {
            if (DebugHelper.IsDesignTime())
            {
                _visibility = Visibility.Visible;
                _backgroundRectangleVisibility = Visibility.Collapsed;
                _titleVisibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Properties

        #region Visibility

        /// <summary>
        /// Stays Collapsed until a Show call makes it visible; Clean collapses it again.
        /// </summary>
        private Visibility _visibility = Visibility.Collapsed;
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Set by the Title setter and reset to Visible by Clean.
        /// </summary>
        private Visibility _titleVisibility = Visibility.Visible;
        public Visibility TitleVisibility
        {
            get
            {
                return _titleVisibility;
            }
            set
            {
                _titleVisibility = value;
                OnPropertyChanged("TitleVisibility");
            }
        }

        #endregion Visibility

        #region Text

        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        #endregion Text
        
        #region Title

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;

                // Example: a Title of "  " gives Collapsed, and a Title of "Save" gives Visible.
                TitleVisibility = string.IsNullOrWhiteSpace(_title) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                OnPropertyChanged("Title");
            }
        }

        #endregion Title

        #region Buttons

        /// <summary>
        /// Null means no built-in buttons; a control that reports its own result hides the buttons
        /// this way.
        /// </summary>
        private MessageBoxButton? _buttons = MessageBoxButton.OK;
        public MessageBoxButton? Buttons
        {
            get
            {
                return _buttons;
            }
            set
            {
                if (value.HasValue)
                {
                    _buttons = value.Value;
                }
                else
                {
                    _buttons = null;
                }

                // The four button visibility properties are computed from _buttons, so each change
                // is announced for them too.
                OnPropertyChanged("Buttons");
                OnPropertyChanged("IsOkButtonVisible");
                OnPropertyChanged("IsCancelButtonVisible");
                OnPropertyChanged("IsYesButtonVisible");
                OnPropertyChanged("IsNoButtonVisible");
            }
        }

        #endregion Buttons

        #region Image

        private InternalMessageBoxImage _image = InternalMessageBoxImage.Info; 

        public InternalMessageBoxImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
                // ImageSource is computed from _image, hence the second notification.
                OnPropertyChanged("ImageSource");
            }
        }
        #endregion Image

        #region Command

        private InternalMessageBoxResultCommand _buttonClickedCommand;
        public InternalMessageBoxResultCommand ButtonClickedCommand
        {
            get
            {
                return _buttonClickedCommand;
            }
            set
            {
                _buttonClickedCommand = value;
                OnPropertyChanged("ButtonClickedCommand");
            }
        }

        #endregion Command

        #region BackgroundRectangle Visibility
        
        /// <summary>
        /// Has no initializer, so outside design time it starts as Visibility.Visible, the enum's
        /// zero value.
        /// </summary>
        private Visibility _backgroundRectangleVisibility;
        public Visibility BackgroundRectangleVisibility
        {
            get
            {
                return _backgroundRectangleVisibility;
            }
            set
            {
                _backgroundRectangleVisibility = value;
                OnPropertyChanged("BackgroundRectangleVisibility");
            }
        }
        #endregion

        #region texts

        #region ok

        private string _okText;
        public string OkText
        {
            get
            {
                // A null or empty stored caption falls back to the application resource
                // PritaNix.Ok; a missing resource or a non-string value yields null.
                if (!string.IsNullOrEmpty(_okText))
                    return _okText;

                return Application.Current.TryFindResource("PritaNix.Ok") as string;
            }
            set
            {
                _okText = value;
                OnPropertyChanged("OkText");
            }
        }

        #endregion ok

        #region cancel

        private string _cancelText;
        public string CancelText
        {
            get
            {
                // Same fallback as OkText, using PritaNix.Cancel.
                if (!string.IsNullOrEmpty(_cancelText))
                    return _cancelText;

                return Application.Current.TryFindResource("PritaNix.Cancel") as string;
            }
            set
            {
                _cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }

        #endregion cancel

        #region yes

        private string _yesText;
        public string YesText
        {
            get
            {
                // Same fallback as OkText, using PritaNix.Yes.
                if (!string.IsNullOrEmpty(_yesText))
                    return _yesText;

                return Application.Current.TryFindResource("PritaNix.Yes") as string;
            }
            set
            {
                _yesText = value;
                OnPropertyChanged("YesText");
            }
        }

        #endregion yes

        #region no

        private string _noText;
        public string NoText
        {
            get
            {
                // Same fallback as OkText, using PritaNix.No.
                if (!string.IsNullOrEmpty(_noText))
                    return _noText;

                return Application.Current.TryFindResource("PritaNix.No") as string;
            }
            set
            {
                _noText = value;
                OnPropertyChanged("NoText");
            }
        }

        #endregion no

        #endregion texts

        #region converter properties

        public Visibility IsOkButtonVisible
        {
            get
            {
                // A null _buttons equals no value, so every button property is Collapsed. Example:
                // OKCancel shows OK and Cancel, and YesNoCancel shows Yes, No and Cancel.
                if (_buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel)
                    return System.Windows.Visibility.Visible;

                return System.Windows.Visibility.Collapsed;
            }
        }
        public Visibility IsCancelButtonVisible
        {
            get
            {
                if (_buttons == MessageBoxButton.YesNoCancel || _buttons == MessageBoxButton.OKCancel)
                    return System.Windows.Visibility.Visible;

                return System.Windows.Visibility.Collapsed;
            }
        }
        public Visibility IsYesButtonVisible
        {
            get
            {
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                    return System.Windows.Visibility.Visible;

                return System.Windows.Visibility.Collapsed;
            }
        }
        public Visibility IsNoButtonVisible
        {
            get
            {
                // Same test as IsYesButtonVisible, so Yes and No always appear together.
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                    return System.Windows.Visibility.Visible;

                return System.Windows.Visibility.Collapsed;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                // FindResource throws if a key is missing, and the as-cast yields null for a
                // resource that is not a BitmapImage.
                switch (_image)
                {
                    case InternalMessageBoxImage.Ok:
                        return Application.Current.FindResource("OkImage") as System.Windows.Media.Imaging.BitmapImage;

                    case InternalMessageBoxImage.Warning:
                        return Application.Current.FindResource("WarningImage") as System.Windows.Media.Imaging.BitmapImage;

                    case InternalMessageBoxImage.Error:
                        return Application.Current.FindResource("ErrorImage") as System.Windows.Media.Imaging.BitmapImage;

                    case InternalMessageBoxImage.Question:
                        return Application.Current.FindResource("QuestionImage") as System.Windows.Media.Imaging.BitmapImage;

                    case InternalMessageBoxImage.Info:
                        return Application.Current.FindResource("InfoImage") as System.Windows.Media.Imaging.BitmapImage;

                    case InternalMessageBoxImage.None:
                        return null;
                }
                
                // Reached only for values outside the named members, which fall back to the info
                // image.
                return Application.Current.FindResource("InfoImage") as System.Windows.Media.Imaging.BitmapImage;
            }
        }

        #endregion converter properties

        #endregion Properties

        #region Methods

        /// <summary>
        /// The close handlers call this before reporting the result. Title is left as is, and the
        /// text Show overloads overwrite it.
        /// </summary>
        public void Clean()
        {
            Visibility = System.Windows.Visibility.Collapsed;
            TitleVisibility = System.Windows.Visibility.Visible;
            Text = null;
            // Buttons and Image are reset through their fields, so no change notification goes out
            // for them or their derived properties until they are set again.
            _buttons = MessageBoxButton.OK;
            _image = InternalMessageBoxImage.Info;
            ButtonClickedCommand = null;

            // Clearing the captions makes them fall back to the resource texts the next time the
            // box is shown.
            OkText = null;
            CancelText = null;
            YesText = null;
            NoText = null;
        }
        #endregion Methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
