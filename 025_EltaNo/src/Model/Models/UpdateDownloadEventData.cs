/*
 * Progress report for an update download: target file name and paths, progress and size figures,
 * the current state and a localized error text.
 */
using EltaNo.Model.Enums;

namespace EltaNo.Model.Models
{
    public class UpdateDownloadEventData
    {
        public string FileName { get; set; }
        public string FileDirectory { get; set; }
        public string FileDestination { get; set; }

        public double DownloadProgress { get; set; }
        public double DownloadSize { get; set; }

        public UpdateDownloadState UpdateDownloadState { get; set; }
        public string LocalizedErrorMessage { get; set; }
    }
}
