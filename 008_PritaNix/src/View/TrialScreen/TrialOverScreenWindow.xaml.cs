/*
 * A window that hosts TrialOverScreen. Its constructor passes in the app information and the
 * without-discount price and link. It closes when the control raises OnClose. Once loaded, it
 * sizes itself to the control's measured size plus the caption height. It then centers itself over
 * the application's main window, or over its own first position when there is no main window, and
 * keeps the top-left corner from going negative.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using AlbeLix.Models;

namespace PritaNix.View.TrialScreen
{
    public partial class TrialOverScreenWindow : Window
    {
        public TrialOverScreenWindow(AppInformation appInformation, TrialScreenParameter parameter)
        {
            InitializeComponent();
            TrialOverScreen.AppInformation = appInformation;

            // With a null parameter, Price and WebsiteUrl stay null, so the control falls back to
            // its localized resources.
            if (parameter != null)
            {
                TrialOverScreen.Price = parameter.PriceWithoutDiscount;
                TrialOverScreen.WebsiteUrl = parameter.WebsiteLinkWithoutDiscount;
            }
        }

        private void TrialOverScreen_OnOnClose(object sender, EventArgs e)
        {
            Close();
        }

        private void TrialOverScreenWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // This default center, taken from the window's own initial bounds, is used only when
            // there is no main window.
            double centerX = Left + Width / 2;
            double centerY = Top + Height / 2;

            if (Application.Current != null && Application.Current.MainWindow is Window mainWindow)
            {
                centerX = mainWindow.Left + mainWindow.Width / 2;
                centerY = mainWindow.Top + mainWindow.Height / 2;
            }

            // The window grows by the chrome caption so the control's full height fits. For
            // example, a desired size of 400x300 with a caption of 30 gives a 400x330 window.
            Height = TrialOverScreen.DesiredSize.Height + WindowChrome.GetWindowChrome(this).CaptionHeight;
            Width = TrialOverScreen.DesiredSize.Width;

            // Example: a main window at Left 100 and Width 800 gives centerX 500, so a 400-wide
            // window gets left 300. A negative result is clamped to 0.
            double left = centerX - Width / 2;
            double top = centerY - Height / 2;

            Left = left > 0 ? left : 0;
            Top = top > 0 ? top : 0;
        }
    }
}
