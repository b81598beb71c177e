using AlbeLix.Models;

namespace AlbeLix.Helper
{
    public static class UserAgentHelper
    {
        /// <summary>
        /// For example "SyncManager/24.01 (AppId 47; Build 59635; Windows 10, x64bit, Revision 0)".
        /// </summary>
        public static string CreateUserAgentHeaderValue(AppInformation appInformation)
        {
            return $"{appInformation.AppName}/{appInformation.VersionString} (AppId {appInformation.AppId}; Build {appInformation.BuildNumber}; {WindowsVersionHelper.VersionString})";
        }
    }
}
