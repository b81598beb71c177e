/*
 * Shows a folder browser, preselecting path plus a trailing backslash when that folder exists. It
 * returns SelectedPath without checking whether the dialog was confirmed.
 */
using AlbeLix.Helper;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System.IO;

namespace SyncManager.Helper
{
    public static class FolderPickerHelper
    {
        public static string OpenFolderDialog(string path = "")
        {
            var dlg = new VistaFolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path)) 
            {
                dlg.SelectedPath = path + "\\";
            }

            ViewHelper.ExecuteOnGuiThread(() => {
                dlg.ShowDialog();
            });
            return dlg.SelectedPath;
        }
    }
}
