/*
 * Code-behind for a check-mark drawing whose colour comes from the Fill dependency property, which
 * is green unless set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     CheckMark.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckMark
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(CheckMark), new UIPropertyMetadata(Brushes.Green));
        public CheckMark()
        {
            // Content stays null until the markup loads, so this call must come before the root
            // element is given this control as its DataContext for bindings to Fill.
            InitializeComponent();
            ((FrameworkElement) Content).DataContext = this;
        }

        #region DependencyProperties

        public Brush Fill
        {
            get => (Brush) GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        #endregion DependencyProperties
    }
}
