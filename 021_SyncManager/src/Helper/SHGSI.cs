/*
 * Flags for stock icon requests, each taking its value from the matching SHGFI flag, so the two
 * enums agree bit for bit.
 */
using System;

namespace SyncManager.Helper
{
    [Flags]
    public enum SHGSI : uint
    {
        /// <summary>
        /// Zero, like SHGSI_LARGEICON, so it cannot be tested as a set bit.
        /// </summary>
        SHGSI_ICONLOCATION = 0,
        SHGSI_ICON = (uint)SHGFI.Icon,
        SHGSI_SYSICONINDEX = (uint)SHGFI.SysIconIndex,
        SHGSI_LINKOVERLAY = (uint)SHGFI.LinkOverlay,
        SHGSI_SELECTED = (uint)SHGFI.Selected,
        SHGSI_LARGEICON = (uint)SHGFI.LargeIcon,
        SHGSI_SMALLICON = (uint)SHGFI.SmallIcon,
        SHGSI_SHELLICONSIZE = (uint)SHGFI.ShellIconSize
    }
}
