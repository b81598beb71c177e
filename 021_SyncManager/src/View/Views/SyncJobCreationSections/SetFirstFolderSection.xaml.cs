/*
 * Code-behind for the creation step that sets the first folder; its constructor only loads the
 * XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Views.SyncJobCreationSections
{
    /// <summary>
    /// Interaction logic for SetFirstFolderSection.xaml
    /// </summary>
    public partial class SetFirstFolderSection : UserControl
    {
        public SetFirstFolderSection()
        {
            InitializeComponent();
        }
    }
}
