/*
 * Code-behind for a fixed settings drawing; it has no properties, and its constructor only loads
 * the XAML markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für SettingsImage.xaml
    /// </summary>
    public partial class SettingsImage
    {
        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public SettingsImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
