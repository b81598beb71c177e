/*
 * Code-behind for one dashboard item view; the constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for SyncDashboardItemControl.xaml
    /// </summary>
    public partial class SyncDashboardItemControl : UserControl
    {
        public SyncDashboardItemControl()
        {
            InitializeComponent();
        }
    }
}
