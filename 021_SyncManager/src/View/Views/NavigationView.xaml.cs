/*
 * Code-behind for the navigation view that only loads its XAML content when constructed.
 */
using SyncManager.Properties;
using System.Windows.Controls;

namespace SyncManager.View.Views
{
    /// <summary>
    /// NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl
    {
        public NavigationView()
        {
            InitializeComponent();
        }
    }
}
