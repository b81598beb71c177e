/*
 * Code-behind for a fixed support-settings drawing; it has no properties, and its constructor only
 * loads the XAML markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für SupportSettingsImage.xaml
    /// </summary>
    public partial class SupportSettingsImage
    {
        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public SupportSettingsImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
