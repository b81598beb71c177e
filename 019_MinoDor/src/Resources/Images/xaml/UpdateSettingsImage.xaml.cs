/*
 * Code-behind for a fixed update-settings drawing; it has no properties, and its constructor only
 * loads the XAML markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für UpdateSettingsImage.xaml
    /// </summary>
    public partial class UpdateSettingsImage
    {
        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public UpdateSettingsImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
