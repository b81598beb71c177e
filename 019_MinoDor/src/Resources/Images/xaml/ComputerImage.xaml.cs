/*
 * Code-behind for a computer drawing whose border, solid fill and translucent parts each take a
 * brush from a dependency property. The defaults are black, white and a translucent white. The
 * constructor only loads the markup and, unlike CheckMark, sets no DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     ComputerImage.xaml の相互作用ロジック
    /// </summary>
    public partial class ComputerImage
    {
        #region DependencyPropertys

        public static readonly DependencyProperty ImageBorderBrushProperty = DependencyProperty.Register("ImageBorderBrush", typeof(Brush), typeof(ComputerImage), new UIPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty ImageFullFillBrushProperty = DependencyProperty.Register("ImageFullFillBrush", typeof(Brush), typeof(ComputerImage), new UIPropertyMetadata(Brushes.White));

        /// <summary>
        /// BrushConverter parses the ARGB string once, when the static field is initialised, giving
        /// white with alpha 0x67, which is 103 of 255 or about 40% opaque; every instance shares
        /// this default brush.
        /// </summary>
        public static readonly DependencyProperty TransparentImageBrushProperty = DependencyProperty.Register("TransparentImageBrush", typeof(Brush), typeof(ComputerImage), new UIPropertyMetadata((SolidColorBrush) new BrushConverter().ConvertFrom("#67FFFFFF")));

        #endregion Initial

        #region Properties

        #region border

        /// <summary>
        /// Bindings and styles set in XAML go to the dependency property directly rather than
        /// through this wrapper or the two below, so logic added to them would be skipped.
        /// </summary>
        public Brush ImageBorderBrush
        {
            get => (Brush) GetValue(ImageBorderBrushProperty);
            set => SetValue(ImageBorderBrushProperty, value);
        }

        #endregion border

        #region CompleteFill

        public Brush ImageFullFillBrush
        {
            get => (Brush) GetValue(ImageFullFillBrushProperty);
            set => SetValue(ImageFullFillBrushProperty, value);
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

        public ComputerImage()
        {
            InitializeComponent();
        }

        #endregion constructor
    }
}
