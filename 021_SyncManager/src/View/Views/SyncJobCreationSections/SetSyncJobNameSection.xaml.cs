/*
 * Code-behind for the sync job name step that moves on to the next creation step when Enter is
 * pressed on a valid name that is not yet taken.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.View.Views.SyncJobCreationSections
{
    /// <summary>
    /// Interaction logic for SetSyncJobNameSection.xaml
    /// </summary>
    public partial class SetSyncJobNameSection : UserControl
    {
        public SetSyncJobNameSection()
        {
            InitializeComponent();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !Validation.GetHasError((TextBox)sender))
            {
                // Both the TextBox validation and the view model's IsNameAlreadyAssigned check
                // must pass; otherwise Enter is ignored and the step stays put.
                if (!((SyncJobCreationViewModel)DataContext).IsNameAlreadyAssigned)
                {
                    ((SyncJobCreationViewModel)DataContext).NextViewCommand.Execute(null);
                }
            }
        }
    }
}
