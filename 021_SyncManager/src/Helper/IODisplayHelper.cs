/*
 * Shortens a path for display to at most wantedLength characters by calling PathCompactPathEx from
 * shlwapi, which inserts an ellipsis. The buffer and cchMax are one larger to hold the terminating
 * null.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SyncManager.Helper
{
    public class IODisplayHelper
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx(
          [Out] StringBuilder pszOut,
          string szPath,
          int cchMax,
          int dwFlags);

        public static string CompactPath(string longPathName, int wantedLength)
        {
            var stringbuilder = new StringBuilder(wantedLength + 1);
            PathCompactPathEx(stringbuilder, longPathName, wantedLength + 1, 0);
            return stringbuilder.ToString();
        }
    }
}
