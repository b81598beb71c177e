/*
 * Lets the user pick the sync direction of a bound SyncJob. Each of three click handlers records
 * the current direction, writes a new one into the job's source connection, unchecks the element
 * named SyncDirectionControl, and then reports the old and new values to the dashboard view model.
 * SyncJob and its SyncSourceConnection must therefore be set before any handler fires. A separate
 * handler starts or stops a selection storyboard when an ellipse's watched property changes.
 */
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.ViewModel.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SyncManager.View.Controls
{
    /// <summary>
    /// Interaction logic for SyncDirectionSelectionControl.xaml
    /// </summary>
    public partial class SyncDirectionSelectionControl : UserControl, INotifyPropertyChanged
    {
        #region Attributes and Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The PropertyChanged raise in this setter runs only when code assigns through this
        /// wrapper; WPF bindings write through SetValue and skip it.
        /// </summary>
        public SyncJob SyncJob
        {
            get {
                return (SyncJob)GetValue(SyncJobProperty); 
            }
            set { 
                SetValue(SyncJobProperty, value);
                NotifyPropertyChanged();
            }
        }

        public bool ShowSyncDirectionOptions
        {
            get { return (bool)GetValue(ShowSyncDirectionOptionsProperty); }
            set { SetValue(ShowSyncDirectionOptionsProperty, value); }
        }

        public static readonly DependencyProperty ShowSyncDirectionOptionsProperty =
                DependencyProperty.Register(
                "ShowSyncDirectionOptions",
                typeof(bool),
                typeof(SyncDirectionSelectionControl),
                new PropertyMetadata(false));

        /// <summary>
        /// No metadata is passed, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty SyncJobProperty =
                DependencyProperty.Register(
                "SyncJob",
                typeof(SyncJob),
                typeof(SyncDirectionSelectionControl));

        #endregion

        public SyncDirectionSelectionControl()
        {
            InitializeComponent();
        }

        #region Event Methods
        private void ActivateLeftSync(object sender, RoutedEventArgs e)
        {
            // The old value is captured before the write so the notification can report the
            // change; the left option maps to RightToLeft.
            SyncDirection oldDirection = SyncJob.SyncSourceConnection.SyncDirection;
            SyncJob.SyncSourceConnection.SyncDirection = SyncDirection.RightToLeft;
            // Clears the checked state of the named XAML element after every choice.
            SyncDirectionControl.IsChecked = false;

            NotifySyncJobDirectionChange(oldDirection, SyncJob.SyncSourceConnection.SyncDirection);
        }

        private void NotifySyncJobDirectionChange(SyncDirection fromDirection, SyncDirection ToDirection)
        {
            var dataContext = this.DataContext;

            // Exact type match, so a derived view model or any other DataContext gets no
            // notification, even though the job's direction has already changed.
            if (dataContext.GetType() == typeof(SyncJobDashboardViewModel))
            {
                var context = (SyncJobDashboardViewModel)dataContext;
                context.UpdateSelectedSyncJobDirectionAsync(fromDirection, ToDirection);
            }
        }

        private void ActivateBothSync(object sender, RoutedEventArgs e)
        {
            SyncDirection oldDirection = SyncJob.SyncSourceConnection.SyncDirection;
            // Bidirectional is set regardless of the old value, so choosing the current option
            // still sends a notification whose old and new values are equal.
            SyncJob.SyncSourceConnection.SyncDirection = SyncDirection.Bidirectional;
            SyncDirectionControl.IsChecked = false;

            NotifySyncJobDirectionChange(oldDirection, SyncJob.SyncSourceConnection.SyncDirection);
        }

        private void ActivateRightSync(object sender, RoutedEventArgs e)
        {
            SyncDirection oldDirection = SyncJob.SyncSourceConnection.SyncDirection;
            // The right option maps to LeftToRight, the mirror of ActivateLeftSync.
            SyncJob.SyncSourceConnection.SyncDirection = SyncDirection.LeftToRight;
            SyncDirectionControl.IsChecked = false;

            NotifySyncJobDirectionChange(oldDirection, SyncJob.SyncSourceConnection.SyncDirection);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the call in the SyncJob setter raises
        /// the event for "SyncJob".
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void HandleSelectionAnimation(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The storyboard starts only when the new value is true and the ellipse is visible;
            // every other case stops it.
            if ((bool)e.NewValue && ((Ellipse)sender).Visibility == Visibility.Visible)
                ((Storyboard)Resources["SelectOptionAnimation"]).Begin();
            else
                ((Storyboard)Resources["SelectOptionAnimation"]).Stop();
        }
        #endregion

    }
}
