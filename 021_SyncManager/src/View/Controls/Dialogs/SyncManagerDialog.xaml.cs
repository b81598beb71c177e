using System.Windows.Controls;

namespace SyncManager.View.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for SyncManagerDialog.xaml
    /// </summary>
    public partial class SyncManagerDialog : UserControl
    {
        /// <summary>
        /// This dialog has no logic of its own; its XAML defines what it shows.
        /// </summary>
        public SyncManagerDialog()
        {
            InitializeComponent();
        }
    }
}
