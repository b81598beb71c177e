/*
 * User control that exposes one bindable string dependency property, Path, whose default is an
 * empty string rather than null, for use by its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using SyncManager.Global.Model;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for DynamicCloudIcon.xaml
    /// </summary>
    public partial class DynamicCloudIcon : UserControl
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(DynamicCloudIcon), new PropertyMetadata(""));

        public string Path
        {
            // Reads go through the dependency property system, so a bound value is what comes
            // back.
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public DynamicCloudIcon()
        {
            InitializeComponent();
        }
    }
}
