/*
 * Code-behind for a fixed drawing that only loads its markup; the @ lets the keyword lock serve as
 * the class name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MinoDor.Resources.Images.xaml
{
    /// <summary>
    ///     Lock.xaml の相互作用ロジック
    /// </summary>
    public partial class @lock
    {
        public @lock()
        {
            InitializeComponent();
        }
    }
}
