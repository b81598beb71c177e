using System.Windows;
using System.Windows.Controls;

namespace PritaNix.Controls.Dialogs.BeldaTor.View {
    /// <summary>
    /// The visual child that was added or removed; one of the two arguments is null, depending on
    /// the change.
    /// </summary>
    public delegate void ChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved);

    /// <summary>
    /// A Grid that raises an event whenever a visual child is added or removed, so
    /// BeldaTorPanel can track whether an overlay is present.
    /// </summary>
    public class BeldaTorGrid : Grid {
        public event ChildrenChanged ChildrenChanged;

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
            // The base call runs first, so handlers see the grid after the base class has
            // processed the change.
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            ChildrenChanged?.Invoke(visualAdded, visualRemoved);
        }
    }
}
