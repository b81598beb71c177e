using System.Windows;

namespace AlbeLix.Models
{
    /// <summary>
    /// One monitor, as <see cref="Helper.MonitorHelper"/> lists it.
    /// </summary>
    public class MonitorInfo
    {
        public bool IsPrimary { get; set; }
        public Rect Bounds { get; set; }
        /// <summary>
        /// The bounds without the taskbar.
        /// </summary>
        public Rect WorkArea { get; set; }
    }
}
