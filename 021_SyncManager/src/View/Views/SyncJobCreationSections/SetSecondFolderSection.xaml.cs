/*
 * Code-behind for the creation step that sets the second folder; its constructor only loads the
 * XAML markup.
 */
using System.Windows.Controls;

namespace SyncManager.View.Views.SyncJobCreationSections
{
    /// <summary>
    /// Interaction logic for SetSecondFolderSection.xaml
    /// </summary>
    public partial class SetSecondFolderSection : UserControl
    {
        public SetSecondFolderSection()
        {
            InitializeComponent();
        }
    }
}
