/*
 * Shows localized update-available message boxes whose title and text come from application
 * resources, combined with the program name and version. Both methods run their work through
 * ViewHelper.ExecuteOnGuiThread. They return silently when there is no WPF Application, and they
 * log an error instead of showing anything when a resource lookup yields no usable text. The
 * manual variant asks Yes/No and opens the download URL on Yes, while the other only informs with
 * OK.
 */
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;
using System;
using System.Windows;

namespace MinoDor.Helper
{
    public class UpdateMessageHelper
    {
        /// <summary>
        /// Shows the UpdateAvailable MessageBox. NOTE: Translations need to be stored in LordaNia-Dictionaries with specific keys.
        /// </summary>
        /// <param name="programName">Name of the program.</param>
        /// <param name="url">Url to download from</param>
        /// <param name="version">Name of the Version</param>
        /// <see cref="LordaNia.Helper.TranslationParser"/>
        public static void ShowManualUpdateAvailable(string programName, string url, string version = null, ICytaLin logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                // Without a running Application there are no resources to look up, so nothing is
                // shown or logged.
                if (System.Windows.Application.Current == null)
                    return;

                var title = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Title") as string;
                title = programName + " - " + title;

                string text;
                // A null or whitespace version selects the plain text. Otherwise the
                // TextWithVersion resource is used as a format string, so "Version {0} is ready"
                // with "2.1" becomes "Version 2.1 is ready".
                if (string.IsNullOrWhiteSpace(version) == true)
                {
                    text = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Text") as string;
                }
                else
                {
                    text = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.TextWithVersion") as string;
                    if (!string.IsNullOrWhiteSpace(text))
                        text = string.Format(text, version);
                }

                // A missing translation leads to a log entry rather than an empty box. With no
                // logger, nothing is reported.
                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(text))
                {
                    logger?.Error("Error showing ManualUpdateAvailable message box. Could not find translations.");
                }
                else
                {
                    // The main window is passed as owner so the box is tied to it.
                    var result = System.Windows.MessageBox.Show(Application.Current?.MainWindow, text, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                    if (result == MessageBoxResult.Yes)
                    {
                        // The URL is opened only on Yes; No or closing the box does nothing.
                        InternetHelper.OpenUrl(url);
                    }
                }
            });
        }

        /// <summary>
        /// Shows the UpdateAvailable MessageBox. NOTE: Translations need to be stored in LordaNia-Dictionaries with specific keys.
        /// </summary>
        /// <param name="programName">Name of the program.</param>
        /// <param name="version">Name of the Version</param>
        /// <see cref="LordaNia.Helper.TranslationParser"/>
        public static void ShowUpdateAvailable(string programName, string version = null, ICytaLin logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                if (System.Windows.Application.Current == null)
                    return;

                var title = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Title") as string;
                title = programName + " - " + title;

                string text;
                if (string.IsNullOrWhiteSpace(version) == true)
                {
                    text = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Text") as string;
                }
                else
                {
                    text = System.Windows.Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.TextWithVersion") as string;
                    if (!string.IsNullOrWhiteSpace(text))
                        text = string.Format(text, version);
                }

                // Same rule as the manual variant: an empty text means the box is skipped and an
                // error is logged.
                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(text))
                {
                    logger?.Error("Error showing UpdateAvailable message box. Could not find translations.");
                }
                else
                    System.Windows.MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }


    }
}
