/*
 * Code-behind for the sync job dashboard section; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Views.SubNavigationSections
{
    /// <summary>
    /// Interaction logic for SyncJobDashboardSection.xaml
    /// </summary>
    public partial class SyncJobDashboardSection : UserControl
    {
        public SyncJobDashboardSection()
        {
            InitializeComponent();
        }
    }
}
