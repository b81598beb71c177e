/*
 * Holds one shared, lower-case folder-name set; the default comparer makes lookups case-sensitive.
 */
using System.Collections.Generic;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
    class BlackListHelper
    {
        public static HashSet<string> FolderBlackList = new HashSet<string>() {  "system volume information" };

        public BlackListHelper()
        {
        }
    }
}
