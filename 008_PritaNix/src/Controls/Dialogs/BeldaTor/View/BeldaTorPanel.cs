using AlbeLix.Helper;
using System.Windows;
using System.Windows.Controls;

namespace PritaNix.Controls.Dialogs.BeldaTor.View {

    /// <summary>
    /// BeldaTorPanel added automatically to the <see cref="BeldaTor"/> can be displayed on multiple pages per application. The BeldaTor class automatically detects BeldaTorPanel controls, but in some cases they may not be part of the application and therefore cannot be detected automatically. 
    /// You can easily add these missing BeldaTorPanel controls to the list <see cref="BeldaTor.CustomAddedMessageBoxPanels"/> manually. As soon as you have added at least one control, the detection automatically will switch to the custom added ones.
    /// </summary>
    public class BeldaTorPanel : ContentControl {
        /// <summary>
        /// HasChildren is true while at least one message box is overlaid on this panel. It is set
        /// only by MainPanel_ChildrenChanged, not by callers.
        /// </summary>
        public static readonly DependencyProperty HasChildrenProperty =
            DependencyProperty.Register("HasChildren", typeof(bool), typeof(BeldaTorPanel));

        /// <summary>
        /// Identifier is the name matched by BeldaTor's panelName. Matching is exact and
        /// case-sensitive.
        /// </summary>
        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register("Identifier", typeof(string), typeof(BeldaTorPanel));

        public bool HasChildren {
            get { return (bool) GetValue(HasChildrenProperty); }
            set { SetValue(HasChildrenProperty, value); }
        }

        /// <summary>
        /// Depth in the visual tree recorded during detection, starting at 0 for the main window.
        /// It is used to choose the highest panel.
        /// </summary>
        internal int Level { get; set; }

        /// <summary>
        /// The Identifier is required to work with multiple BeldaTorPanel per window. So it should be as unique as possible.
        /// </summary>
        public string Identifier {
            get { return (string) GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        /// <summary>
        /// The grid is created once in the constructor and replaced as Content. Message boxes are
        /// added to its Children, not to Content.
        /// </summary>
        public BeldaTorGrid MainPanel { get; } = null;

        public BeldaTorPanel() {
            // At design time the panel is collapsed, so the empty overlay layer does not cover the
            // designer surface.
            if (DebugHelper.IsDesignTime()) Visibility = Visibility.Collapsed;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            // ChildrenChanged is hooked before the grid becomes Content, so no child change can be
            // missed.
            MainPanel = new BeldaTorGrid();
            MainPanel.ChildrenChanged += MainPanel_ChildrenChanged;
            Content = MainPanel;
        }

        private void MainPanel_ChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
            // Any addition sets the flag. It is cleared only when a removal is reported while
            // Children.Count reads 1, so the result depends on the count at notification time.
            if (visualAdded != null) HasChildren = true;
            else if (visualRemoved != null && MainPanel.Children.Count == 1) HasChildren = false;
        }

        /// <summary>
        /// Used for debugging output, for example "Main, 2" for Identifier "Main" at level 2.
        /// </summary>
        public override string ToString() {
            string identifier = Identifier;
            // Without an Identifier, the type-based base text is used instead.
            if(string.IsNullOrWhiteSpace(identifier)) identifier = base.ToString();
            return identifier + ", " + Level;
        }
    }
}
