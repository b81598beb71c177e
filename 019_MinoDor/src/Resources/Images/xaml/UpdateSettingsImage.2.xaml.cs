using System.Windows.Controls;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    /// Interaction logic for UpdateSettingsImage.xaml
    /// </summary>
    public partial class UpdateSettingsImage : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the image content declared in the matching XAML file.
        /// </summary>
        public UpdateSettingsImage()
        {
            InitializeComponent();
        }
    }
}
