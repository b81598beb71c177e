/*
 * Status display control whose code-behind exposes a sync status, an on-demand flag and an icon
 * size as bindable dependency properties, with no logic beyond the constructor.
 */
using SyncManager.Global.Enums;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for SyncStatusControl.xaml
    /// </summary>
    public partial class SyncStatusControl : UserControl
    {
        /// <summary>
        /// When unset, this holds the SyncStatus member whose value is zero.
        /// </summary>
        public static readonly DependencyProperty SyncStatusProperty =
          DependencyProperty.Register(
            "SyncStatus",
            typeof(SyncStatus),
            typeof(SyncStatusControl),
            new PropertyMetadata(default(SyncStatus)));

        /// <summary>
        /// Registered without metadata, so IsOnDemand reads false until it is set.
        /// </summary>
        public static readonly DependencyProperty IsOnDemandProperty =
                DependencyProperty.Register(
                "IsOnDemand",
                typeof(bool),
                typeof(SyncStatusControl));

        /// <summary>
        /// Defaults to 35, smaller than the 48 default of SyncDirectionControl's IconSize.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty =
          DependencyProperty.Register(
            "IconSize",
            typeof(int),
            typeof(SyncStatusControl),
            new PropertyMetadata(35));

        public int IconSize
        {
            get { return (int)GetValue(IconSizeProperty); }
            set { this.SetValue(IconSizeProperty, value); }
        }

        public SyncStatus SyncStatus
        {
            get { return (SyncStatus)GetValue(SyncStatusProperty); }
            set { SetValue(SyncStatusProperty, value); }
        }

        public bool IsOnDemand
        {
            get { return (bool)GetValue(IsOnDemandProperty); }
            set { SetValue(IsOnDemandProperty, value); }
        }

        public SyncStatusControl()
        {
            InitializeComponent();
        }
    }
}
