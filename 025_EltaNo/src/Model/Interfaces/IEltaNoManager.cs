/*
 * Contract for checking an app's update in a given language and fetching it, with download
 * progress pushed to the callback as UpdateDownloadEventData.
 */
using AlbeLix.Models;
using EltaNo.Model.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace EltaNo.Model.Interfaces
{
    public interface IEltaNoManager
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(AppInformation appInformation, CultureInfo language, bool debug);

        Task RetrieveUpdateAsync(AppInformation appInformation, CultureInfo language, bool debug, Action<UpdateDownloadEventData> progressCallback);
    }
}
