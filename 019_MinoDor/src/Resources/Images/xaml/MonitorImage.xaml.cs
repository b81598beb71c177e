/*
 * Code-behind for a monitor drawing whose solid and translucent parts take their brushes from two
 * dependency properties, white and translucent white by default. The constructor only loads the
 * markup and sets no DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     MonitorImage.xaml の相互作用ロジック
    /// </summary>
    public partial class MonitorImage
    {
        #region DependencyPropertys

        public static readonly DependencyProperty FullImageBrushProperty = DependencyProperty.Register("FullImageBrush", typeof(Brush), typeof(MonitorImage), new UIPropertyMetadata(Brushes.White));

        /// <summary>
        /// Uses the same ARGB string as ComputerImage, parsed once for this class into white at
        /// alpha 0x67, 103 of 255. It is registered separately, so a change to one control's
        /// default does not reach the other.
        /// </summary>
        public static readonly DependencyProperty TransparentImageBrushProperty = DependencyProperty.Register("TransparentImageBrush", typeof(Brush), typeof(MonitorImage), new UIPropertyMetadata((SolidColorBrush) new BrushConverter().ConvertFrom("#67FFFFFF")));

        #endregion Initial

        #region Properties

        #region CompleteFill

        public Brush FullImageBrush
        {
            get => (Brush) GetValue(FullImageBrushProperty);
            set => SetValue(FullImageBrushProperty, value);
        }

        #endregion CompleteFill

        #region Transparent

        public Brush TransparentImageBrush
        {
            get => (Brush) GetValue(TransparentImageBrushProperty);
            set => SetValue(TransparentImageBrushProperty, value);
        }

        #endregion Transparent

        #endregion Properties

        #region constructor

        public MonitorImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
