using System.Diagnostics;

namespace VelneRa.Helpers
{
    public static class InternetTools
    {
        /// <summary>
        /// Opens the url in the default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            Process.Start(url);
        }
    }
}
