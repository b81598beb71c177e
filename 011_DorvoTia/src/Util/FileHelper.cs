using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace DorvoTia.Util
{
	public static class FileHelper
	{
		[DllImport("libc", SetLastError = true)]
		private static extern int futimens(int fd, long[] times);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetFileTime(SafeFileHandle file, ref long creationTime, ref long lastAccessTime, ref long lastWriteTime);

		/// <summary>
		/// Sets creation, last access and last write time of the open file to the given time. Off
		/// Windows (Mono, where the handle is the file descriptor) only access and write time.
		/// </summary>
		public static void UpdateFileTime(SafeFileHandle file, DateTime time)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				var ticks = time.ToUniversalTime().Ticks - 621355968000000000L;
				long seconds = ticks / 10000000, nanoseconds = ticks % 10000000 * 100;
				if (futimens((int)file.DangerousGetHandle(), new[] { seconds, nanoseconds, seconds, nanoseconds }) != 0)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				return;
			}

			var fileTime = time.ToFileTimeUtc();
			if (!SetFileTime(file, ref fileTime, ref fileTime, ref fileTime))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
