/*
 * Hosts the TrialRunningScreen control in a window configured from a TrialScreenParameter. The
 * parameter becomes the DataContext and may center the window. Non-empty text keys become dynamic
 * resource references on the control, and the language is passed through. The window closes when
 * the control raises OnClose, and it sizes itself to the control once that control has loaded.
 */
using MinoDor.Model.TrialScreen;
using System;
using System.Windows;

namespace MinoDor.View.Controls.TrialScreen
{
    /// <summary>
    /// Interaction logic for TrialRunningScreenWindow.xaml
    /// </summary>
    public partial class TrialRunningScreenWindow
    {
        public TrialRunningScreenWindow(TrialScreenParameter parameter)
        {
            // The window starts oversized; once the control has loaded,
            // WindowHelper.ResizeToContent sizes it to the content.
            Width = Int32.MaxValue;
            Height = Int32.MaxValue;
            // Assigned before InitializeComponent so XAML bindings see the parameter from the
            // start.
            DataContext = parameter;
            InitializeComponent();

            if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // SetResourceReference makes each text follow later changes to its resource, such as a
            // language switch. Empty keys, or a null parameter, leave the property untouched.
            if (!string.IsNullOrEmpty(parameter?.Feature1Key))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature1Property, parameter.Feature1Key);

            if (!string.IsNullOrEmpty(parameter?.Feature2Key))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature2Property, parameter.Feature2Key);

            if (!string.IsNullOrEmpty(parameter?.Feature3Key))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature3Property, parameter.Feature3Key);

            if (!string.IsNullOrEmpty(parameter?.Feature4Key))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature4Property, parameter.Feature4Key);

            if (!string.IsNullOrEmpty(parameter?.Feature5Key))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature5Property, parameter.Feature5Key);

            if (!string.IsNullOrEmpty(parameter?.OptionalIntroductionKey))
                TrialRunningScreen.SetResourceReference(TrialRunningScreen.AdditionalTextProperty, parameter.OptionalIntroductionKey);

            // A null parameter passes null here, leaving the control without a Language.
            TrialRunningScreen.Language = parameter?.Language;
        }

        private void TrialRunningScreen_OnOnClose(object sender, EventArgs e)
        {
            Close();
        }

        private void TrialRunningScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            AlbeLix.Helper.WindowHelper.ResizeToContent(this, TrialRunningScreen, false);
        }
    }
}
