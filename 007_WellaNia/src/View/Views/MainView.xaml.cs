/*
 * Code-behind for the main view. It appends rows to the view model, forwards text input to the
 * view model's TargetChangedCommand, and turns ShowLanguageSelectionDialogCommand into a bubbling
 * AddNewLanguageEvent that an ancestor element can handle.
 */
using System.Windows;
using System.Windows.Input;

namespace WellaNia.View.Views
{
    public partial class MainView
    {
        public static readonly RoutedEvent AddNewLanguageEvent =
            EventManager.RegisterRoutedEvent("AddNewLanguageEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainView));

        public MainView()
        {
            this.InitializeComponent();
        }

        public event RoutedEventHandler AddNewLanguage
        {
            add => AddHandler(AddNewLanguageEvent, value);
            remove => RemoveHandler(AddNewLanguageEvent, value);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            var mViewModel = (ViewModel.ViewModels.MainViewModel)DataContext;
            // The new row's key is AppName + "." + the current row count, with empty source and
            // target. For example, AppName "App" with 3 rows gives "App.3".
            mViewModel?.Rows?.Add(new ViewModel.ViewModels.LanguageRow(((ViewModel.ViewModels.MainViewModel)DataContext).AppName + "." + ((ViewModel.ViewModels.MainViewModel)DataContext).Rows.Count, string.Empty, string.Empty));
        }

        private void MainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is ViewModel.ViewModels.MainViewModel))
                return;

            var viewModel = e.NewValue as ViewModel.ViewModels.MainViewModel;

            // The command is replaced each time a MainViewModel becomes the DataContext; other
            // DataContext values leave it untouched.
            viewModel.ShowLanguageSelectionDialogCommand = new AlbeLix.Commands.RelayCommand(o => { this.RaiseEvent(new RoutedEventArgs(AddNewLanguageEvent)); });
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var viewModel = (ViewModel.ViewModels.MainViewModel)DataContext;
            // Runs for each text input before the text reaches the TextBox, and does nothing if
            // the view model or the command is null.
            viewModel?.TargetChangedCommand?.Execute(null);
        }
    }
}
