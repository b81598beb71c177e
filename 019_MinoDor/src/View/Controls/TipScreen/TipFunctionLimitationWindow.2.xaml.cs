/*
 * Window that hosts a function-limitation tip screen. It takes a TipScreenParameter as its data
 * context and copies the placement, language and up to five feature resource keys onto the hosted
 * control. It closes when that control raises its close event and fits itself to the control once
 * the control has loaded.
 */
using AlbeLix.Helper;
using MinoDor.Model.TipScreen;
using System.Windows;

namespace MinoDor.View.Controls.TipScreen
{
    /// <summary>
    /// Interaction logic for TipFunctionLimitationWindow.xaml
    /// </summary>
    public partial class TipFunctionLimitationWindow
    {
        public TipFunctionLimitationWindow(TipScreenParameter parameter)
        {
            // The window starts at the maximum size and is shrunk to the hosted control in the
            // loaded handler.
            Width = int.MaxValue;
            Height = int.MaxValue;
            // Set before InitializeComponent so XAML bindings see the parameter from their first
            // evaluation.
            DataContext = parameter;
            InitializeComponent();

            // A null parameter compares unequal here, so the startup location from the XAML is
            // kept.
            if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.TipFunctionLimitationScreen.Language = parameter?.Language;

            // Each non-empty key becomes a dynamic resource reference, so the feature text follows
            // later changes to that resource. A null parameter skips all five.
            if (!string.IsNullOrEmpty(parameter?.Feature1Key))
                this.TipFunctionLimitationScreen.SetResourceReference(TipFunctionLimitationScreen.Feature1Property, parameter.Feature1Key);
            if (!string.IsNullOrEmpty(parameter?.Feature2Key))
                this.TipFunctionLimitationScreen.SetResourceReference(TipFunctionLimitationScreen.Feature2Property, parameter.Feature2Key);
            if (!string.IsNullOrEmpty(parameter?.Feature3Key))
                this.TipFunctionLimitationScreen.SetResourceReference(TipFunctionLimitationScreen.Feature3Property, parameter.Feature3Key);
            if (!string.IsNullOrEmpty(parameter?.Feature4Key))
                this.TipFunctionLimitationScreen.SetResourceReference(TipFunctionLimitationScreen.Feature4Property, parameter.Feature4Key);
            if (!string.IsNullOrEmpty(parameter?.Feature5Key))
                this.TipFunctionLimitationScreen.SetResourceReference(TipFunctionLimitationScreen.Feature5Property, parameter.Feature5Key);
        }

        private void TipFunctionLimitationScreen_OnOnClose(object sender, System.EventArgs e)
        {
            Close();
        }

        private void TipFunctionLimitationScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.ResizeToContent(this, this.TipFunctionLimitationScreen);
        }
    }
}
