/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace WellaNia.View.Views
{
    /// <summary>
    ///     Interaction logic for LanguageSelectionUserControl.xaml
    /// </summary>
    public partial class LanguageSelectionUserControl : UserControl
    {
        public LanguageSelectionUserControl()
        {
            this.InitializeComponent();
        }
    }
}
