using System.Windows.Controls;

namespace SyncManager.View.Views
{
    /// <summary>
    /// Interaction logic for SubNavigationView.xaml
    /// </summary>
    public partial class SubNavigationView : UserControl
    {
        public SubNavigationView()
        {
            // Builds the element tree from the XAML; named elements are null until this call
            // returns.
            InitializeComponent();
        }
    }
}
