/*
 * Window that hosts a TipScreen. The TipScreenParameter becomes its data context, and the
 * placement, language and up to five feature resource keys are copied onto the control. The window
 * closes when the control raises OnClose and fits itself to the control once the control has
 * loaded.
 */
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.Model.TipScreen;
using System.Windows;

namespace MinoDor.View.Controls.TipScreen
{
    /// <summary>
    /// Interaction logic for TipScreenWindow.xaml
    /// </summary>
    public partial class TipScreenWindow
    {
        public TipScreenWindow(TipScreenParameter parameter)
        {
            // The window starts at the maximum size and is shrunk to the hosted control by the
            // loaded handler.
            Width = int.MaxValue;
            Height = int.MaxValue;
            // Set before InitializeComponent so XAML bindings see the parameter from their first
            // evaluation.
            DataContext = parameter;
            InitializeComponent();

            // A null parameter compares unequal, so the startup location from the XAML is kept.
            if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            TipScreen.Language = parameter?.Language;

            // Non-empty keys become dynamic resource references, so the feature texts follow later
            // resource changes. A null parameter skips all five.
            if (!string.IsNullOrEmpty(parameter?.Feature1Key))
                TipScreen.SetResourceReference(TipScreen.Feature1Property, parameter.Feature1Key);
            if (!string.IsNullOrEmpty(parameter?.Feature2Key))
                TipScreen.SetResourceReference(TipScreen.Feature2Property, parameter.Feature2Key);
            if (!string.IsNullOrEmpty(parameter?.Feature3Key))
                TipScreen.SetResourceReference(TipScreen.Feature3Property, parameter.Feature3Key);
            if (!string.IsNullOrEmpty(parameter?.Feature4Key))
                TipScreen.SetResourceReference(TipScreen.Feature4Property, parameter.Feature4Key);
            if (!string.IsNullOrEmpty(parameter?.Feature5Key))
                TipScreen.SetResourceReference(TipScreen.Feature5Property, parameter.Feature5Key);
        }

        private void TipScreen_OnOnClose(object sender, System.EventArgs e)
        {
            Close();
        }

        private void TipScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.ResizeToContent(this, this.TipScreen);
        }
    }
}
