using System.Windows.Controls;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    /// Interaction logic for SettingsImage.xaml
    /// </summary>
    public partial class SettingsImage : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the image content declared in the matching XAML file.
        /// </summary>
        public SettingsImage()
        {
            InitializeComponent();
        }
    }
}
