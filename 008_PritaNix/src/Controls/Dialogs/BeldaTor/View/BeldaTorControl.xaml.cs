/*
 * Code-behind for the overlay view that BeldaTor adds to a panel's grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace PritaNix.Controls.Dialogs.BeldaTor.View {
    public partial class BeldaTorControl : UserControl {
        public BeldaTorControl() {
            InitializeComponent();
        }
    }
}
