using System.Windows.Controls;

namespace SyncManager.View.Views.MainSections
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Loads the XAML for the settings view; no other setup runs here.
            InitializeComponent();
        }
    }
}
