/*
 * Code-behind for a fixed information-settings drawing; it has no properties, and its constructor
 * only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für InformationSettingsImage.xaml
    /// </summary>
    public partial class InformationSettingsImage
    {
        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public InformationSettingsImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
