using System.Windows.Controls;

namespace PrinoTia.Resources.Icons
{
    /// <summary>
    /// Interaction logic for sademoji.xaml
    /// </summary>
    public partial class SadEmoji : UserControl
    {
        /// <summary>
        /// Loads the control's XAML content; without this call the icon renders empty.
        /// </summary>
        public SadEmoji()
        {
            InitializeComponent();
        }
    }
}
