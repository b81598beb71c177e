/*
 * Code-behind for an animated icon control that starts or stops its CircleAnimation storyboard
 * whenever a boolean dependency property it is wired to changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.Resources.Icons
{
    /// <summary>
    /// Interaction logic for SyncRunningIcon.xaml
    /// </summary>
    public partial class SyncRunningIcon : UserControl
    {
        public SyncRunningIcon()
        {
            InitializeComponent();
        }

        private void HandleAnimation(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Begins only when the new value is true and the control is visible; every other case,
            // such as true while hidden or collapsed, stops the storyboard. Casting NewValue to
            // bool requires a boolean property.
            if ((bool) e.NewValue && ((UserControl) sender).Visibility == Visibility.Visible)
            {
                ((System.Windows.Media.Animation.Storyboard) Resources["CircleAnimation"]).Begin();
            }
            else
            {
                ((System.Windows.Media.Animation.Storyboard) Resources["CircleAnimation"]).Stop();
            }
        }
    }
}
