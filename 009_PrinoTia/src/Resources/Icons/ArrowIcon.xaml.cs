using System.Windows.Controls;

namespace PrinoTia.Resources.Icons
{
    /// <summary>
    /// Interaction logic for arrowicon.xaml
    /// </summary>
    public partial class ArrowIcon : UserControl
    {
        /// <summary>
        /// Loads the control's XAML content; without this call the icon renders empty.
        /// </summary>
        public ArrowIcon()
        {
            InitializeComponent();
        }
    }
}
