/*
 * Code-behind for the sync direction step; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Views.SyncJobCreationSections
{
    /// <summary>
    /// Interaction logic for SetSyncDirection.xaml
    /// </summary>
    public partial class SetSyncDirection : UserControl
    {
        public SetSyncDirection()
        {
            InitializeComponent();
        }
    }
}
