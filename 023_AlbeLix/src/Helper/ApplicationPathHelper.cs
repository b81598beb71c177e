/*
 * Gives the application's folder and file paths. Most calls are passed straight to
 * ApplicationHelper; only the company folder under the user's local application data is built
 * here, and it is created when it is first asked for.
 */
using System;
using System.IO;
using AlbeLix.Models;

namespace AlbeLix.Helper
{
    /// <summary>
    /// The application's folders and files; see <see cref="ApplicationHelper"/>.
    /// </summary>
    public static class ApplicationPathHelper
    {
        public static string GetApplicationPath() => ApplicationHelper.GetApplicationPath();

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation) => ApplicationHelper.GetApplicationLocalAppDataPath(appInformation);

        public static string GetApplicationJsonSettingsPath(AppInformation appInformation) => ApplicationHelper.GetApplicationJsonSettingsPath(appInformation);

        /// <summary>
        /// Always passes null as ApplicationHelper's argument.
        /// </summary>
        public static string GetLanguageFolderPath() => ApplicationHelper.GetLanguageFolderPath(null);

        public static string GetTranslatorPath() => ApplicationHelper.GetTranslatorPath();

        /// <summary>
        /// LocalApplicationData\Company, created when missing.
        /// </summary>
        public static string GetCompanyLocalAppDataPath(string companyName)
        {
            // A null, empty or whitespace name throws before any path is built, so no folder is
            // ever created in LocalApplicationData itself.
            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new NullReferenceException($"{nameof(companyName)} is null or whitespace");
            }

            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName);
            // Creates any missing folders on the path and does nothing when they already exist, so
            // repeated calls return the same path.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
