/*
 * Display control that exposes a sync direction, a sync status, an icon size and a sync job as
 * dependency properties so XAML can bind them. The code-behind only stores these values; any
 * rendering from them happens in the markup.
 */
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for SyncDirectionControl.xaml
    /// </summary>
    public partial class SyncDirectionControl : UserControl
    {
        /// <summary>
        /// Until a binding or setter supplies a value, this holds the SyncDirection member whose
        /// value is zero.
        /// </summary>
        public static readonly DependencyProperty SyncDirectionProperty =
          DependencyProperty.Register(
            "SyncDirection",
            typeof(SyncDirection),
            typeof(SyncDirectionControl),
            new PropertyMetadata(default(SyncDirection)));

        public static readonly DependencyProperty SyncStatusProperty =
          DependencyProperty.Register(
            "SyncStatus",
            typeof(SyncStatus),
            typeof(SyncDirectionControl),
            new PropertyMetadata(default(SyncStatus)));

        /// <summary>
        /// Defaults to 48 when nothing is set; the wrapper below casts the stored object back to
        /// int.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty =
          DependencyProperty.Register(
            "IconSize",
            typeof(int),
            typeof(SyncDirectionControl),
            new PropertyMetadata(48));

        /// <summary>
        /// The name string given to Register must match the CLR wrapper's name for XAML bindings to
        /// resolve it.
        /// </summary>
        public static readonly DependencyProperty SyncJobProperty =
                DependencyProperty.Register(
                "SyncJob",
                typeof(SyncJob),
                typeof(SyncDirectionControl),
                new PropertyMetadata(null));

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

        public SyncJob SyncJob
        {
            get { return (SyncJob)GetValue(SyncJobProperty); }
            set { SetValue(SyncJobProperty, value); }
        }

        public SyncDirection SyncDirection
        {
            get { return (SyncDirection)GetValue(SyncDirectionProperty); }
            set { SetValue(SyncDirectionProperty, value); }
        }

        public SyncDirectionControl()
        {
            InitializeComponent();
        }
    }
}
