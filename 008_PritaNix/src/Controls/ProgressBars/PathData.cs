/*
 * Holds the shape, stroke, size, alignment, margin and rotation of one drawn path; ProgressGauge
 * builds one per divider mark in RenderOverlay and collects them in its Overlay property.
 */
using System.Windows;
using System.Windows.Media;

namespace PritaNix.Controls.ProgressBars
{
    public class PathData
    {
        public Geometry Geometry { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public Transform RenderTransform { get; set; }
    }
}
