/*
 * Shortens a path for display through the shell function PathCompactPathEx, which replaces middle
 * parts of the path with an ellipsis.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace SyncManager.Global.Helpers
{
    public class IODisplayHelper
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx([System.Runtime.InteropServices.Out] System.Text.StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

        public static string CompactPath(string longPathName, int wantedLength)
        {
            // The buffer size and cchMax both include the terminating null, so wantedLength 20
            // leaves room for 20 visible characters.
            var sb = new StringBuilder(wantedLength + 1);
            PathCompactPathEx(sb, longPathName, wantedLength + 1, 0);
            
            return sb.ToString();
        }
    }
}
