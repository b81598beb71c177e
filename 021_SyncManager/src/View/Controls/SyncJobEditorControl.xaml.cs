/*
 * Editor view whose code-behind only declares bindable settings: the SyncJob to edit, an Origin
 * string, whether the sync direction options show at startup, and the visibility of the edit
 * button. The constructor loads the markup, and any use of these values happens in the XAML.
 */
using SyncManager.Global.Model;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for SyncJobEditorControl.xaml
    /// </summary>
    public partial class SyncJobEditorControl : UserControl
    {
        /// <summary>
        /// Defaults to Visible, so a host must set Collapsed or Hidden to hide the edit button.
        /// </summary>
        public static readonly DependencyProperty EditButtonVisibilityProperty =
                DependencyProperty.Register(
                "EditButtonVisibility",
                typeof(Visibility),
                typeof(SyncJobEditorControl),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// False by default; a host opts in by setting it to true.
        /// </summary>
        public static readonly DependencyProperty ShowSyncDirectionOptionsOnStartupProperty =
                DependencyProperty.Register(
                "ShowSyncDirectionOptionsOnStartup",
                typeof(bool),
                typeof(SyncJobEditorControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty SyncJobProperty =
                DependencyProperty.Register(
                "SyncJob",
                typeof(SyncJob),
                typeof(SyncJobEditorControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to an empty string instead of null.
        /// </summary>
        public static readonly DependencyProperty OriginProperty =
                DependencyProperty.Register(
                "Origin",
                typeof(string),
                typeof(SyncJobEditorControl),
                new PropertyMetadata(""));

        /// <summary>
        /// Null until a host assigns or binds a job.
        /// </summary>
        public SyncJob SyncJob
        {
            get { return (SyncJob)GetValue(SyncJobProperty); }
            set { SetValue(SyncJobProperty, value); }
        }

        public string Origin
        {
            get { return (string)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        public bool ShowSyncDirectionOptionsOnStartup
        {
            get { return (bool)GetValue(ShowSyncDirectionOptionsOnStartupProperty); }
            set { SetValue(ShowSyncDirectionOptionsOnStartupProperty, value); }
        }

        public Visibility EditButtonVisibility
        {
            get { return (Visibility)GetValue(EditButtonVisibilityProperty); }
            set { SetValue(EditButtonVisibilityProperty, value); }
        }

        public SyncJobEditorControl()
        {
            InitializeComponent();
        }
    }
}
