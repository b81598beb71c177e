/*
 * Turns the icon of an existing file into a WPF ImageSource, first through its associated icon and
 * otherwise through the first icon resource read via shell32; a missing file gives null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawIcon = System.Drawing.Icon;
using DrawIconExtractor = System.Drawing.Icon;

namespace VelneRa.Helpers
{
    public class IconHelper
    {
        [DllImport("shell32.dll")]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static ImageSource GetIconImage(string path)
        {
            ImageSource imageIcon = null;
            if (File.Exists(path))
            {
                var hBitmap = IntPtr.Zero;
                var icon = DrawIconExtractor.ExtractAssociatedIcon(path);
                if (icon == null)
                {
                    // Some execute files not have associated icon, need to do in another way
                    var index = 0;
                    // Index 0 takes the first icon in the file; the handle belongs to this method
                    // and is released with DestroyIcon below.
                    hBitmap = ExtractIcon(Process.GetCurrentProcess().Handle, path, index);
                    icon = DrawIcon.FromHandle(hBitmap);
                }

                // The image is built while the icon handle is still valid, before either release
                // below.
                imageIcon = Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                icon.Dispose();
                // Only the fallback path creates an unmanaged handle, and Icon.FromHandle does not
                // take ownership of it, so disposing the Icon alone would leave the handle
                // allocated.
                if (hBitmap != IntPtr.Zero)
                {
                    DestroyIcon(hBitmap);
                }
            }

            return imageIcon;
        }
    }
}
