// Stand-in for the maker's notification library AbNotification (not available): shows the
// UserControl of an ICustomNotification as a toast window in the lower right corner of the work
// area until the notification raises Close or its duration has passed. Only the called members.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AbNotification.Interface;

namespace AbNotification.Interface
{
    public interface ICustomNotification
    {
        UserControl UserControl { get; }
        event EventHandler Close;
    }
}

namespace AbNotification
{
    public class NotificationManager
    {
        private readonly Dictionary<ICustomNotification, Window> _shown = new Dictionary<ICustomNotification, Window>();

        /// <summary>
        /// durationMs null keeps the toast until the notification closes it. offset lifts the toast
        /// by that many pixels above the corner.
        /// </summary>
        public void AddNotification(ICustomNotification notification, int? durationMs, int offset)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(() => Show(notification, durationMs, offset));
        }

        private void Show(ICustomNotification notification, int? durationMs, int offset)
        {
            // A notification shown again replaces its earlier toast (its control can have one parent only).
            if (_shown.TryGetValue(notification, out var earlier)) earlier.Close();

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Content = notification.UserControl
            };
            EventHandler close = (sender, e) => window.Close();
            DispatcherTimer timer = null;
            notification.Close += close;
            window.Closed += (sender, e) =>
            {
                notification.Close -= close;
                timer?.Stop();
                window.Content = null;
                if (_shown.TryGetValue(notification, out var current) && current == window) _shown.Remove(notification);
            };
            window.Loaded += (sender, e) =>
            {
                var area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth;
                window.Top = area.Bottom - window.ActualHeight - offset;
            };
            _shown[notification] = window;
            window.Show();

            if (durationMs.HasValue)
            {
                timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(durationMs.Value) };
                timer.Tick += (sender, e) => window.Close();
                timer.Start();
            }
        }
    }
}
