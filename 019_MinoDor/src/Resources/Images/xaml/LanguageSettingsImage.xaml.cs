/*
 * Code-behind for a fixed language-settings drawing; it has no properties, and its constructor
 * only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für LanguageSettingsImage.xaml
    /// </summary>
    public partial class LanguageSettingsImage
    {
        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public LanguageSettingsImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
