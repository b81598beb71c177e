using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for FileStatusControl.xaml
    /// </summary>
    public partial class FileStatusControl : UserControl
    {
        /// <summary>
        /// This control has no logic of its own; its XAML defines everything it shows.
        /// </summary>
        public FileStatusControl()
        {
            InitializeComponent();
        }
    }
}
