/*
 * Code-behind for the sync job view that saves the title when Enter is pressed and puts focus in
 * the title box when a button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.View.Views.MainSections
{
    /// <summary>
    /// Interaction logic for SyncJobView.xaml
    /// </summary>
    public partial class SyncJobView : UserControl
    {
        public SyncJobView()
        {
            InitializeComponent();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // The sender is cast to TextBox, so this handler must be attached to one; Enter while
            // that box has a validation error does nothing.
            if (e.Key == Key.Return && !Validation.GetHasError((TextBox)sender))
            {
                ((SyncJobDashboardViewModel)DataContext).SaveSyncJobTitlecommand.Execute(null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SyncJobTitle.Focus();
            // Placing the caret at the end lets typing continue after the existing title text.
            SyncJobTitle.CaretIndex = SyncJobTitle.Text.Length;
        }
    }
}
