/*
 * Hosts TipFunctionLimitationScreen in a window whose DataContext is the TipScreenParameter. It
 * hands the parameter's Language to the screen and closes when the screen raises OnClose. On
 * Loaded it asks WindowHelper.ResizeToContent to fit the window to the screen and records a shown
 * event with the parameter's telemetry key.
 */
using AlbeLix.Helper;
using MinoDor.Model.TipScreen;
using DrabeRex;
using System.Windows;

namespace MinoDor.View.Controls.TipScreen
{
    public partial class TipFunctionLimitationWindow : Window
    {
        private readonly TipScreenParameter _parameter;

        public TipFunctionLimitationWindow(TipScreenParameter parameter)
        {
            _parameter = parameter;
            // Starting size in place until WindowHelper.ResizeToContent runs on Loaded.
            Width = int.MaxValue;
            Height = int.MaxValue;

            DataContext = _parameter;

            InitializeComponent();

            if (_parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Must follow InitializeComponent, which assigns the named TipFunctionLimitationScreen
            // field.
            TipFunctionLimitationScreen.Language = _parameter?.Language;
        }

        private void TipFunctionLimitationScreen_OnOnClose(object sender, System.EventArgs e)
        {
            Close();
        }

        private void TipFunctionLimitationScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.ResizeToContent(this, TipFunctionLimitationScreen, false);
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tiptrial_functionlimitation_shown", _parameter?.FunctionLimitationTelemetryKey, 0, null, true);
        }
    }
}
