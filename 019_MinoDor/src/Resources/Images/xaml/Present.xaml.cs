/*
 * Code-behind for a fixed present drawing; the constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Present.xaml の相互作用ロジック
    /// </summary>
    public partial class Present
    {
        public Present()
        {
            InitializeComponent();
        }
    }
}
