using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for LogItemControl.xaml
    /// </summary>
    public partial class LogItemControl : UserControl
    {
        /// <summary>
        /// This control has no logic of its own; its XAML defines everything it shows.
        /// </summary>
        public LogItemControl()
        {
            InitializeComponent();
        }
    }
}
