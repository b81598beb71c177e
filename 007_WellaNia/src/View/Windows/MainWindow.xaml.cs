/*
 * Main window code-behind that builds the MainViewModel from the command line when loaded, assigns
 * it as DataContext, and guards closing with a data-loss prompt. Keyboard gestures are attached in
 * stages: loading adds Ctrl+D to MyCommand, and CommandBinding_Executed turns on developer mode
 * and adds Ctrl+N to NewEntry. AddNewLanguageEventHandlerMethod toggles the language selection
 * dialog, and CommandBinding_New_Entry appends a row keyed the same way as the main view's rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using PritaNix.Controls.Dialogs.BeldaTor;
using PritaNix.Controls.Dialogs.BeldaTor.Enums;
using WellaNia.ViewModel.ViewModels;

namespace WellaNia.View.Windows
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so gestures added to these commands are shared by every binding that uses them.
        /// </summary>
        public static RoutedCommand MyCommand { get; set; } = new RoutedCommand();

        public static RoutedCommand NewEntry { get; set; } = new RoutedCommand();

        /// <summary>
        /// When true, OnClosing skips the unsaved-changes prompt.
        /// </summary>
        public bool ForceClose { get; set; } = false;


        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((MainViewModel)DataContext).DeveloperMode = true;
            // Ctrl+N for NewEntry is registered only once this handler has run.
            NewEntry.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
        }

        private void CommandBinding_New_Entry(object sender, ExecutedRoutedEventArgs e)
        {
            MainViewModel mViewModel = (MainViewModel)DataContext;

            mViewModel?.Rows?.Add(new LanguageRow(((MainViewModel)DataContext).AppName + "." + ((MainViewModel)DataContext).Rows.Count, string.Empty, string.Empty));
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (!ForceClose)
            {
                var viewModel = (MainViewModel)DataContext;
                // Closing goes ahead without a prompt when no target language is selected or
                // nothing is modified.
                if (viewModel.SelectedTargetLanguage == null || !viewModel.IsModified)
                    return;

                var messageBoxTitle = System.Windows.Application.Current.FindResource("WellaNia.PossibleDataLoss") as string;
                var messageBoxText = System.Windows.Application.Current.FindResource("WellaNia.PossibleDataLossAppClosing") as string;

                var messageBoxResult = BeldaTor.ShowDialog(messageBoxText, messageBoxTitle, System.Windows.MessageBoxButton.YesNo, BeldaTorImage.Warning);
                // Any answer other than Yes cancels the close.
                if (messageBoxResult != System.Windows.MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }

        private void AddNewLanguageEventHandlerMethod(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hidden counts as not visible, so it also switches to Visible.
            if (LanguageSelectionDialog.Visibility == System.Windows.Visibility.Visible)
            {
                LanguageSelectionDialog.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                LanguageSelectionDialog.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void MainWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Index 0 of GetCommandLineArgs is the program path. After filtering, args[1] is the
            // file or directory to open and args[2] is the developer value.
            var args = Environment.GetCommandLineArgs();

            string developer = null;

            string commandLineTitle = null;
            var filteredArgs = new List<string>();

            foreach (var arg in args)
            {
                const string titleParam = "-title=";

                // Each -title= argument is removed from the list and its underscores become
                // spaces, so -title=My_Tool gives "My Tool". When there are several, the last one
                // wins.
                if (arg.StartsWith(titleParam))
                {
                    var title = arg.Replace(titleParam, "");
                    commandLineTitle = title.Replace("_", " ");
                }
                else
                {
                    filteredArgs.Add(arg);
                }
            }

            args = filteredArgs.ToArray();

            if (args.Length > 2)
                developer = args[2];

            MainViewModel viewModel = null;
            if (args.Length > 1)
            {
                if (System.IO.File.Exists(args[1]) || System.IO.Directory.Exists(args[1]))
                {
                    viewModel = new MainViewModel(args[1], developer);
                }
                else
                {
                    // TryFindResource yields null for a missing key, so the warning is skipped
                    // when the text resource is absent. The text is formatted with the bad path as
                    // {0}.
                    var messageBoxTitle = System.Windows.Application.Current.TryFindResource("WellaNia.WrongParameter") as string;
                    var messageBoxText = System.Windows.Application.Current.TryFindResource("WellaNia.ParameterError") as string;

                    if (!string.IsNullOrEmpty(messageBoxText))
                        BeldaTor.ShowDialog(string.Format(messageBoxText, args[1]), messageBoxTitle, System.Windows.MessageBoxButton.OK, BeldaTorImage.Warning);

                    // An invalid path falls back to the same view model as having no path.
                    viewModel = new MainViewModel(developer);
                }
            }
            else
            {
                viewModel = new MainViewModel(developer);
            }

            if (!string.IsNullOrEmpty(commandLineTitle))
            {
                viewModel.TargetApplicationTitleHeader = commandLineTitle;
            }

            DataContext = viewModel;

            MyCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
        }
    }
}
