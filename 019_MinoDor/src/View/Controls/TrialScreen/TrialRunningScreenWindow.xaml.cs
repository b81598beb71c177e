/*
 * Hosts TrialRunningScreen in a window bound to the TrialScreenParameter and can link the screen's
 * AdditionalText to a resource key taken from the parameter. It hands the Language to the screen
 * and closes on the screen's OnClose. Once loaded, it fits its size through
 * WindowHelper.ResizeToContent and records a shown event.
 */
using AlbeLix.Helper;
using MinoDor.Model.TrialScreen;
using DrabeRex;
using System.Windows;

namespace MinoDor.View.Controls.TrialScreen
{
    public partial class TrialRunningScreenWindow : Window
    {
        public TrialRunningScreenWindow(TrialScreenParameter parameter)
        {
            Width = int.MaxValue;
            Height = int.MaxValue;

            DataContext = parameter;

            InitializeComponent();

            if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (!string.IsNullOrEmpty(parameter?.OptionalIntroductionKey))
            {
                // SetResourceReference makes AdditionalText follow the resource under that key, so
                // replacing the resource updates it and fires the screen's change callback.
                // Without a key, the screen falls back to its own default resource.
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.AdditionalTextProperty, parameter.OptionalIntroductionKey);
            }
            TrialRunningScreen.Language = parameter?.Language;
        }

        private void TrialRunningScreen_OnOnClose(object sender, System.EventArgs e)
        {
            Close();
        }

        private void TrialRunningScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.ResizeToContent(this, TrialRunningScreen, false);
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "trial_running_shown", true);
        }
    }
}
