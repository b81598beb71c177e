/*
 * Shows one line of feature text beside a check mark. The text and the mark's brush come from two
 * dependency properties. The constructor makes the control the data context of its own content, so
 * bindings inside that content can reach both properties.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

namespace MinoDor.View.Controls.TrialScreen
{
    /// <summary>
    /// Interaction logic for FeatureControl.xaml
    /// </summary>
    public partial class FeatureControl : UserControl
    {
        #region Properties

        #region Text

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
           nameof(Text),
           typeof(string), typeof(FeatureControl));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #endregion

        #region CheckMarkBrush

        /// <summary>
        /// Green is the brush used until a caller sets another one.
        /// </summary>
        public static readonly DependencyProperty CheckMarkBrushProperty = DependencyProperty.Register(
            nameof(CheckMarkBrush),
            typeof(Brush), typeof(FeatureControl), new UIPropertyMetadata(Brushes.Green));

        public Brush CheckMarkBrush
        {
            get => (Brush)GetValue(CheckMarkBrushProperty);
            set => SetValue(CheckMarkBrushProperty, value);
        }

        #endregion

        #endregion

        public FeatureControl()
        {
            // Content exists only after InitializeComponent has run. Giving the data context to
            // the content rather than to the control means bindings set on the control from
            // outside still resolve against the parent's context.
            InitializeComponent();

            ((FrameworkElement)Content).DataContext = this;
        }
    }
}
