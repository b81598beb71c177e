/*
 * Code-behind for the message box control: the constructor only loads its XAML, and the helper
 * drives it through its view model data context and its named grids.
 */
using System.Windows.Controls;

namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    /// <summary>
    /// Interaction logic for InternalMessageBox.xaml
    /// </summary>
    public partial class InternalMessageBox : UserControl
    {
        public InternalMessageBox()
        {
            InitializeComponent();
        }
    }
}
