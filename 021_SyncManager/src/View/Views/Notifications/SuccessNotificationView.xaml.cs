/*
 * Success notification used through ICustomNotification that returns itself as its UserControl;
 * both its small and large close buttons raise the same Close event, passing on the button's
 * sender and arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AbNotification.Interface;

namespace SyncManager.View.Views.Notifications
{
    /// <summary>
    /// Interaction logic for SuccessNotificationView.xaml
    /// </summary>
    public partial class SuccessNotificationView : UserControl, ICustomNotification
    {
        public SuccessNotificationView()
        {
            InitializeComponent();
        }

        public UserControl UserControl => this;

        public event EventHandler Close;

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            Close?.Invoke(sender, e);
        }

        private void LargeCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(sender, e);
        }
    }
}
