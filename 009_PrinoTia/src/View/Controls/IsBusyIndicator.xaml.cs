/*
 * Code-behind for a busy indicator user control; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace PrinoTia.View.Controls
{
    /// <summary>
    /// Interaktionslogik für IsBusyIndicator.xaml
    /// </summary>
    public partial class IsBusyIndicator : UserControl
    {
        public IsBusyIndicator()
        {
            InitializeComponent();
        }
    }
}
