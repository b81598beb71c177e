/*
 * Code-behind for the language settings image control; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    /// Interaction logic for LanguageSettingsImage.xaml
    /// </summary>
    public partial class LanguageSettingsImage : UserControl
    {
        public LanguageSettingsImage()
        {
            InitializeComponent();
        }
    }
}
