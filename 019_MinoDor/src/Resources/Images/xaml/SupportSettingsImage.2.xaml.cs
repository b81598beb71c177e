/*
 * Code-behind for the support settings image control; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    /// Interaction logic for SupportSettingsImage.xaml
    /// </summary>
    public partial class SupportSettingsImage : UserControl
    {
        public SupportSettingsImage()
        {
            InitializeComponent();
        }
    }
}
