// Stand-in for the Ookii.Dialogs.Wpf library (not served): the folder picker over the Windows
// Forms FolderBrowserDialog. Only the members SyncManager calls.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog starts in; after OK the chosen folder. Cancel leaves it unchanged.
        /// </summary>
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
