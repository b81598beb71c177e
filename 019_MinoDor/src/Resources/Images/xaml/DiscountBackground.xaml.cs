/*
 * Code-behind for a discount background drawn with the BackgroundBrush dependency property, which
 * is orange unless set. The constructor makes the control the DataContext of its own root element
 * so the markup can bind to that brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Interaktionslogik für DiscountBackground.xaml
    /// </summary>
    public partial class DiscountBackground
    {
        #region DependencyProperties

        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(DiscountBackground), new UIPropertyMetadata(Brushes.Orange));

        #endregion DependencyProperties

        #region constructor

        /// <summary>
        ///     Standardinstanziierungslogik
        /// </summary>
        public DiscountBackground()
        {
            // Content is only available after InitializeComponent, so the DataContext line must
            // follow it.
            InitializeComponent();
            ((FrameworkElement) Content).DataContext = this;
        }

        #endregion constructor

        #region DependencyProperties

        public Brush BackgroundBrush
        {
            get => (Brush) GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        #endregion DependencyProperties
    }
}
