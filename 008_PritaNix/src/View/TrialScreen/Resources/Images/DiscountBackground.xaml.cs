/*
 * Code-behind for a WPF user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace PritaNix.View.TrialScreen.Resources.Images
{
    public partial class DiscountBackground : UserControl
    {
        public DiscountBackground()
        {
            InitializeComponent();
        }
    }
}
