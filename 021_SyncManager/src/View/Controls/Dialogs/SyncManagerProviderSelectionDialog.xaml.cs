/*
 * Code-behind for the provider selection dialog, which copies the path of the clicked radio button
 * into the dialog's view model.
 */
using SyncManager.ViewModel.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.View.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for SyncManagerProviderSelectionDialog.xaml
    /// </summary>
    public partial class SyncManagerProviderSelectionDialog : UserControl
    {
        public SyncManagerProviderSelectionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects DataContext to be a SyncManagerDialogViewModel and the sender's DataContext to
        /// hold the path, taken as its ToString value.
        /// </summary>
        private void SetPath(object sender, RoutedEventArgs e)
        {
            ((SyncManagerDialogViewModel)DataContext).SelectedPath = ((RadioButton)sender).DataContext.ToString();
        }
    }
}
