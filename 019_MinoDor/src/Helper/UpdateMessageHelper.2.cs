/*
 * Shows localized update notices as WPF message boxes: one offers to open a download URL for a
 * manual update, and the other only informs. Both hand their work to ViewHelper.ExecuteOnGuiThread
 * and look up the title and body text in application resources. They pick the versioned text when
 * a version is given, and log an error instead of showing anything when a translation is missing.
 */
using System.Windows;
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;

namespace MinoDor.Helper
{
    public class UpdateMessageHelper
    {
        public static void ShowManualUpdateAvailable(string programName, string url, string version = null,
            ICytaLin logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                // Without a running WPF Application there are no resources or windows, so the
                // notice is skipped silently.
                if (Application.Current == null) return;
                string title = null;
                string text = null;
                title = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Title") as
                                string;
                // Because the program name and separator are prepended, the title is never blank
                // after this line, so in the check below only a missing text resource ends the
                // method.
                title = programName + " - " + title;
                if (string.IsNullOrWhiteSpace(version))
                {
                    text = Application.Current
                        .TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Text") as string;
                }
                else
                {
                    text = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.TextWithVersion") as string;
                    if (!string.IsNullOrWhiteSpace(text))
                        text = string.Format(text, version);
                }

                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(text))
                {
                    logger?.Error(
                        "Error showing ManualUpdateAvailable message box. Could not find translations.");
                    return;
                }

                // The box is owned by the main window, and only a Yes answer opens the URL.
                if (MessageBox.Show(Application.Current?.MainWindow, text, title, MessageBoxButton.YesNo,
                        MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    InternetHelper.OpenUrl(url);
                }
            });
        }

        public static void ShowUpdateAvailable(string programName, string version = null, ICytaLin logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                if (Application.Current == null) return;
                string title = null;
                string text = null;
                title = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Title") as
                    string;
                title = programName + " - " + title;
                if (string.IsNullOrWhiteSpace(version))
                {
                    text = Application.Current
                        .TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Text") as string;
                }
                else
                {
                    text = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.TextWithVersion") as string;
                    if (!string.IsNullOrWhiteSpace(text))
                        text = string.Format(text, version);
                }

                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(text))
                {
                    logger?.Error(
                        "Error showing UpdateAvailable message box. Could not find translations.");
                    return;
                }

                // Unlike the manual variant, this box has no owner window and offers only OK, with
                // nothing done afterwards.
                MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
    }
}
