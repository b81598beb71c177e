using System.IO;

namespace DorvoTia.Util
{
	public static class PathUtil
	{
		/// <summary>
		/// The root of the volume the path lies on, for example "C:\" for "C:\data\a.txt".
		/// </summary>
		public static string GetVolume(string path)
		{
			return Path.GetPathRoot(Path.GetFullPath(path));
		}
	}
}
