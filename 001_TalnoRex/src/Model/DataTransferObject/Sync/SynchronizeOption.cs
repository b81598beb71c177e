/*
 * Copy directions; CheckFile treats the two combined values as two-way, letting the newer side
 * win.
 */
namespace TalnoRex.Model.DataTransferObject.Sync
{
    public enum SynchronizeOption
    {
        Download,
        DownloadAndUpload,
        Upload,
        UploadAndDownload
    }
}
