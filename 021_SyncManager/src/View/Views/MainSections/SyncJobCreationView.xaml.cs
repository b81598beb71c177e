/*
 * Code-behind for the sync job creation view; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Views.MainSections
{
    /// <summary>
    /// Interaction logic for SyncJobCreationView.xaml
    /// </summary>
    public partial class SyncJobCreationView : UserControl
    {
        public SyncJobCreationView()
        {
            InitializeComponent();
        }
    }
}
