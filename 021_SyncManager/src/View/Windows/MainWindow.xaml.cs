/*
 * Each constructed main window replaces the static Instance, so it always refers to the newest
 * window.
 */
using SyncManager.Properties;

namespace SyncManager.View.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public static MainWindow Instance;
       
        public MainWindow()
        {
            this.InitializeComponent();
            Instance = this;
        }
    }

}
