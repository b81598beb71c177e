using SyncManager.Interfaces.ViewModels;
using System.Windows.Controls;

namespace SyncManager.View.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// The four section views share the Grid's single cell.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
