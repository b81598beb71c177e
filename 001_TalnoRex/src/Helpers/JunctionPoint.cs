using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace TalnoRex.Helpers
{
    public static class JunctionPoint
    {
        /// <summary>
        /// True for a folder that is a reparse point (junction, mount point or link).
        /// </summary>
        public static bool IsJunctionPoint(ZlpDirectoryInfo directory)
        {
            return (directory.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }
    }
}
