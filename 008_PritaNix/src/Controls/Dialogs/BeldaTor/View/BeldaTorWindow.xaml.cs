using System.Windows;
using System.Windows.Shell;
using PritaNix.Controls.Dialogs.BeldaTor.Commands;
using PritaNix.Controls.Dialogs.BeldaTor.ViewModel;

namespace PritaNix.Controls.Dialogs.BeldaTor.View
{
    /// <summary>
    /// Interaction logic for BeldaTorWindow.xaml
    /// </summary>
    public partial class BeldaTorWindow : Window
    {
        /// <summary>
        /// Stays None until a button or the titlebar close reports a result, so a window closed by
        /// other means reports None.
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;
        
        public BeldaTorWindow()
        {
            // Starts huge so the first layout pass does not constrain the control; Resize then
            // shrinks the window to the measured content.
            Width = int.MaxValue;
            Height = int.MaxValue;
            
            InitializeComponent();
        }

        private void BeldaTorWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is BeldaTorViewModel viewModel)
            {
                // The handler is attached here because it needs this window for DialogResult and
                // Close; a view model set before this event fires gets no window-closing command.
                viewModel.ButtonClickedCommand = new BeldaTorResultCommand(result =>
                {
                    Result = result;
                    if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                    {
                        // Setting DialogResult on a window shown with ShowDialog also closes it,
                        // so no Close call is needed in the true and false branches.
                        DialogResult = true;
                    }
                    else if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                    {
                        DialogResult = false;
                    }
                    else
                    {
                        // None and any other result leave DialogResult null, which does not close
                        // the window, hence the explicit Close.
                        DialogResult = null;
                        Close();
                    }
                });
            }
        }

        /// <summary>
        /// Measuring needs the control's content and templates to be loaded, so sizing waits for
        /// Loaded.
        /// </summary>
        private void BeldaTorControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// Keeps the dialog centred on the main window after sizing it to its content, and never
        /// lets it start above or left of the screen origin.
        /// </summary>
        private void Resize()
        {
            // Center position of window.
            double centerX = Left + Width / 2;
            // Fallback centre is this window's own centre, used when there is no application or
            // main window.
            double centerY = Top + Height / 2;
            
            // Calculation for center of WPF .NET app/parent window possible?
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                var mainWindow = Application.Current.MainWindow;
                
                centerX = mainWindow.Left + mainWindow.Width / 2;
                centerY = mainWindow.Top + mainWindow.Height / 2;
            }

            BeldaTorControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The extra 10 pixels leave a margin around the content width.
            Width = BeldaTorControl.DesiredSize.Width + 10;
            
            // Also calculate height and set correct height of window. All required values are know only after max width is known.
            BeldaTorControl.Measure(new Size(BeldaTorControl.ActualWidth, double.PositiveInfinity));
            // Throws if no WindowChrome is attached to this window, because GetWindowChrome then
            // returns null.
            Height = BeldaTorControl.DesiredSize.Height + 
                                WindowChrome.GetWindowChrome(this).CaptionHeight;

            // Calculate left over top position again. Width and height of dialog maybe changed since its first position calculation.
            var left = centerX - Width / 2;
            var top = centerY - Height / 2;

            // Negative positions are clamped to 0, so a dialog larger than the main window aligns
            // to the top-left corner instead of being centred.
            Left = left > 0 ? left : 0;
            Top = top > 0 ? top : 0;
        }
    }
}
