/*
 * A window that hosts TrialRunningScreen. Its constructor copies the app information and the
 * with-discount price and link into the control, along with the day counts and feature keys. It
 * closes when the control raises OnClose. Once loaded, it sizes itself to the control's measured
 * size plus the caption height. It then centers over the application's main window, or over its
 * own first position when there is none, and clamps the top-left corner to zero or more.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using AlbeLix.Models;

namespace PritaNix.View.TrialScreen
{
    public partial class TrialRunningScreenWindow : Window
    {
        public TrialRunningScreenWindow(AppInformation appInformation, TrialScreenParameter parameter)
        {
            InitializeComponent();
            TrialRunningScreen.AppInformation = appInformation;

            // With a null parameter, the control keeps default values: null strings, 0 days, and a
            // null feature list, which is collapsed.
            if (parameter != null)
            {
                TrialRunningScreen.Price = parameter.PriceWithDiscount;
                TrialRunningScreen.WebsiteUrl = parameter.WebsiteLinkWithDiscount;
                TrialRunningScreen.DaysLeft = parameter.DaysLeft;
                TrialRunningScreen.MaxDays = parameter.MaxDays;
                // The list reference is assigned, not copied. Items added to it later do not reach
                // the control's visibility until a new list is set.
                TrialRunningScreen.FeatureList = parameter.FeatureKeyList;
            }
        }

        private void TrialRunningScreen_OnOnClose(object sender, EventArgs e)
        {
            Close();
        }

        private void TrialRunningScreenWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Used only when there is no main window to center on.
            double centerX = Left + Width / 2;
            double centerY = Top + Height / 2;

            if (Application.Current != null && Application.Current.MainWindow is Window mainWindow)
            {
                centerX = mainWindow.Left + mainWindow.Width / 2;
                centerY = mainWindow.Top + mainWindow.Height / 2;
            }

            // Height includes the chrome caption, so a 300-high control with a 30 caption gives
            // 330.
            Height = TrialRunningScreen.DesiredSize.Height + WindowChrome.GetWindowChrome(this).CaptionHeight;
            Width = TrialRunningScreen.DesiredSize.Width;

            // Centered on the main window and clamped at 0, so a negative left or top becomes 0.
            double left = centerX - Width / 2;
            double top = centerY - Height / 2;

            Left = left > 0 ? left : 0;
            Top = top > 0 ? top : 0;
        }
    }
}
