using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LordaNia.Model
{
  /// <summary>
  /// Namen von Ordnern, wie die Windows-Shell sie in der installierten Sprache anzeigt.
  /// </summary>
  public static class FolderApi
  {
    private const uint SHGFI_DISPLAYNAME = 0x200;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEINFO
    {
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    /// <summary>
    /// Liefert den Anzeigenamen der Shell; fällt dies fehl, den Ordner-Namen aus dem Pfad.
    /// </summary>
    public static string GetDisplayName(string path)
    {
      try
      {
        var info = new SHFILEINFO();
        if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_DISPLAYNAME) != IntPtr.Zero && !string.IsNullOrEmpty(info.szDisplayName))
          return info.szDisplayName;
      }
      catch (Exception)
      {
        // shell32 fehlt (kein Windows)
      }

      return Path.GetFileName(path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }
  }
}
