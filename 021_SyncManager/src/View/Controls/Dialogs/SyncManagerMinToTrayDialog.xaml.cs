/*
 * Code-behind for the minimize-to-tray dialog view; it only loads its XAML and adds no logic of
 * its own.
 */
using System.Windows.Controls;

namespace SyncManager.View.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for SyncManagerMinToTrayDialog.xaml
    /// </summary>
    public partial class SyncManagerMinToTrayDialog : UserControl
    {
        public SyncManagerMinToTrayDialog()
        {
            InitializeComponent();
        }
    }
}
