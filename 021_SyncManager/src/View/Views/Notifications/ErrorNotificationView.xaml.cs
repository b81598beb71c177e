/*
 * Error notification used through ICustomNotification: its OK button raises OkClicked and then
 * Close, while its close button raises only Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AbNotification.Interface;

namespace SyncManager.View.Views.Notifications
{
    /// <summary>
    /// Interaction logic for ErrorNotificationView.xaml
    /// </summary>
    public partial class ErrorNotificationView : UserControl, ICustomNotification
    {
        public ErrorNotificationView()
        {
            InitializeComponent();
        }

        public UserControl UserControl => this;
        public event EventHandler Close;
        public event EventHandler OkClicked;

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            // OkClicked is raised first, with a null sender and null arguments, so handlers react
            // to the confirmation before the notification is closed.
            OkClicked?.Invoke(null, null);
            Close?.Invoke(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(sender, e);
        }
    }
}
