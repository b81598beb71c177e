/*
 * Opens the named Popup when its button is clicked, which is the only behavior wired in code.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.View.Controls
{
    public partial class SyncJobErrorControl:UserControl
    {
        public SyncJobErrorControl()
        {
            InitializeComponent();
            RegisterName("Self",this);
            if (DesignerProperties.GetIsInDesignMode(this)) return;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = true;
        }
    }
}
