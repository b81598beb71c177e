using System.Windows.Controls;

namespace PrinoTia.Resources.Icons
{
    /// <summary>
    /// Interaction logic for warnung.xaml
    /// </summary>
    public partial class warnung : UserControl
    {
        /// <summary>
        /// Loads the control's XAML content; without this call the icon renders empty.
        /// </summary>
        public warnung()
        {
            InitializeComponent();
        }
    }
}
