using System.Windows.Controls;

namespace SyncManager.View.Views.MainSections
{
    /// <summary>
    /// Interaction logic for FAQView.xaml
    /// </summary>
    public partial class FAQView : UserControl
    {
        public FAQView()
        {
            InitializeComponent();
        }
    }
}
