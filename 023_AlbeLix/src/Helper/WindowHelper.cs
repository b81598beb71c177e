using System.Windows;

namespace AlbeLix.Helper
{
    public static class WindowHelper
    {
        /// <summary>
        /// Sizes the window to its content, at most to the work area, and centres it there when asked.
        /// </summary>
        public static void ResizeToContent(Window window, FrameworkElement content, bool centerWindow = true)
        {
            var workArea = SystemParameters.WorkArea;
            // Windows start oversized so the content is not squeezed before it is measured.
            window.ClearValue(FrameworkElement.WidthProperty);
            window.ClearValue(FrameworkElement.HeightProperty);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxWidth = workArea.Width;
            window.MaxHeight = workArea.Height;
            window.UpdateLayout();
            content.UpdateLayout();

            if (centerWindow)
            {
                window.Left = workArea.Left + (workArea.Width - window.ActualWidth) / 2;
                window.Top = workArea.Top + (workArea.Height - window.ActualHeight) / 2;
            }
        }
    }
}
