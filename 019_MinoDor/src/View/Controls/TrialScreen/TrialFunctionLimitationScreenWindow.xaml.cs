/*
 * A window that hosts the trial limitation screen and is configured from a TrialScreenParameter.
 * The constructor makes the parameter the data context and centers the window only if asked. It
 * then ties up to five feature texts to resource keys and hands the language to the screen. When
 * the screen loads, the window is resized to its content, and the screen's close event closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using MinoDor.Model.TrialScreen;

namespace MinoDor.View.Controls.TrialScreen
{
    /// <summary>
    /// Interaction logic for TrialFunctionLimitationScreenWindow.xaml
    /// </summary>
    public partial class TrialFunctionLimitationScreenWindow
    {
        #region Constructor

        public TrialFunctionLimitationScreenWindow(TrialScreenParameter parameter)
        {
            Width = int.MaxValue; // is needed as we use dynamic width; the initial size
            Height = int.MaxValue; // is needed as we use dynamic width; the initial size


            DataContext = parameter;

            InitializeComponent();
            
            if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen) WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // SetResourceReference keeps each feature text linked to its key, so the text updates
            // when resources change. A null parameter or an empty key leaves that feature unset.
            if (!string.IsNullOrEmpty(parameter?.Feature1Key)) TrialFunctionLimitationScreen.SetResourceReference(MinoDor.View.Controls.TrialScreen.TrialFunctionLimitationScreen.Feature1Property, parameter.Feature1Key);
            if (!string.IsNullOrEmpty(parameter?.Feature2Key)) TrialFunctionLimitationScreen.SetResourceReference(MinoDor.View.Controls.TrialScreen.TrialFunctionLimitationScreen.Feature2Property, parameter.Feature2Key);
            if (!string.IsNullOrEmpty(parameter?.Feature3Key)) TrialFunctionLimitationScreen.SetResourceReference(MinoDor.View.Controls.TrialScreen.TrialFunctionLimitationScreen.Feature3Property, parameter.Feature3Key);
            if (!string.IsNullOrEmpty(parameter?.Feature4Key)) TrialFunctionLimitationScreen.SetResourceReference(MinoDor.View.Controls.TrialScreen.TrialFunctionLimitationScreen.Feature4Property, parameter.Feature4Key);
            if (!string.IsNullOrEmpty(parameter?.Feature5Key)) TrialFunctionLimitationScreen.SetResourceReference(MinoDor.View.Controls.TrialScreen.TrialFunctionLimitationScreen.Feature5Property, parameter.Feature5Key);

            // A null parameter passes null, which just leaves the screen without a language
            // subscription.
            TrialFunctionLimitationScreen.Language = parameter?.Language;
        }
        #endregion

        #region Methods
        #region OnLoaded
        private void TrialFunctionLimitationScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs after the screen has loaded, so the oversized starting size can shrink to what
            // the screen actually needs.
            WindowHelper.ResizeToContent(this, TrialFunctionLimitationScreen, false);
        }
        #endregion

        #region OnClosed
        private void TrialFunctionLimitationScreen_OnClosed(object sender, EventArgs e)
        {
            // Handles the screen's close event from either button and closes this window.
            Close();
        }
        #endregion
        #endregion
    }
}
