using AlbeLix.Models;
using EltaNo.Model.Models;
using EltaNo.Model.Remote.Models;
using System;
using System.Globalization;

namespace EltaNo.Model.Remote.Interfaces
{
    /// <summary>
    /// Server-side update operations. Each takes a culture that selects the language of the results
    /// and a debug flag.
    /// </summary>
    public interface IRemoteUpdateService
    {
        /// <summary>
        /// Checks an appId with a version against the server if a new update is available
        /// </summary>
        /// <returns>
        /// An UpdateCheckResult telling whether an update is available, its version, its type and the Uri to get it
        /// </returns>
        UpdateCheckResult CheckForUpdate(int appId, double version, Purpose purpose, string promoTag, CultureInfo cultureInfo, bool debug);

        /// <summary>
        /// Checks an appId with a version against the server if a new update is available
        /// </summary>
        /// <returns>
        /// An UpdateCheckResult telling whether an update is available, its version, its type and the Uri to get it
        /// </returns>
        UpdateCheckResult CheckForUpdate(AppInformation appInformation, CultureInfo cultureInfo, bool debug);

        /// <summary>
        /// Downloads the available update and reports its progress to downloadCallback.
        /// </summary>
        void DownloadUpdate(AppInformation appInformation, CultureInfo cultureInfo, bool debug, Action<UpdateDownloadEventData> downloadCallback);
    }
}
