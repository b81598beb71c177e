using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using AlbeLix.Models;

namespace AlbeLix.Helper
{
    /// <summary>
    /// The monitors of this machine, in screen pixels.
    /// </summary>
    public static class MonitorHelper
    {
        public static List<MonitorInfo> GetAllMonitors()
        {
            return Screen.AllScreens.Select(s => new MonitorInfo
            {
                IsPrimary = s.Primary,
                Bounds = new Rect(s.Bounds.X, s.Bounds.Y, s.Bounds.Width, s.Bounds.Height),
                WorkArea = new Rect(s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height)
            }).ToList();
        }

        /// <summary>
        /// The monitor whose bounds contain the point, or null.
        /// </summary>
        public static MonitorInfo GetMonitorFromPoint(List<MonitorInfo> monitors, double x, double y)
        {
            return monitors?.FirstOrDefault(m => m.Bounds.Contains(x, y));
        }

        /// <summary>
        /// A rectangle of the given size centred in the work area of the monitor, shrunk to fit;
        /// null without a monitor.
        /// </summary>
        public static Rect? GetCenteredAppRectInMonitor(MonitorInfo monitor, double width, double height)
        {
            if (monitor == null)
            {
                return null;
            }
            var area = monitor.WorkArea;
            width = System.Math.Min(width, area.Width);
            height = System.Math.Min(height, area.Height);
            return new Rect(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2, width, height);
        }

        public static bool IsRectangleCompletelyInMonitor(MonitorInfo monitor, Rect rect)
        {
            return monitor != null && monitor.WorkArea.Contains(rect);
        }
    }
}
