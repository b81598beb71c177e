/*
 * User control that exposes one bindable Source dependency property of type SyncSource, default
 * null, so a sync source can be bound into the control's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using SyncManager.Global.Model;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for DeviceControl.xaml
    /// </summary>
    public partial class DeviceControl : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(SyncSource), typeof(DeviceControl), new PropertyMetadata(null));

        public SyncSource Source
        {
            // The wrapper only forwards to GetValue and SetValue, so values from bindings or
            // styles on SourceProperty are what it returns.
            get { return (SyncSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public DeviceControl()
        {
            InitializeComponent();
        }
    }
}
