/*
 * Transfer directions; Upload is the zero default, not NotSet.
 */
namespace SyncManager.ViewModel.Vo
{
    #region Using

    #endregion

    public enum Direction
    {
        Upload,
        Download,
        UploadAndDownload,
        NotSet
    }
}
