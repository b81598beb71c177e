namespace EltaNo.Model.Enums
{
    /// <summary>
    /// The underlying numbers follow declaration order (None is 0, Finished is 11), not the order
    /// of the download lifecycle; Connecting comes after Downloading. Reordering or inserting
    /// members changes these numbers for any code that stores or compares them numerically. The
    /// failure and stop states are not grouped together.
    /// </summary>
    public enum UpdateDownloadState
    {
         /// <summary>
        /// Default, download not initialized
        /// </summary>
        None,

        /// <summary>
        /// The file is currently downloading
        /// </summary>
        Downloading,

        /// <summary>
        /// The downloader is retrieving the remote data
        /// </summary>
        Connecting,

        /// <summary>
        /// The file couldn't be downloaded because something went wrong
        /// </summary>
        Error,

        /// <summary>
        /// The file couldn't be downloaded because the remote file wasn't found
        /// </summary>
        NotFound,

        /// <summary>
        /// The file is currently stopping the download
        /// </summary>
        Stopping,

        /// <summary>
        /// The file was stopped downloading
        /// </summary>
        Stopped,

        /// <summary>
        /// Download not started yet
        /// </summary>
        NonStarted,

        /// <summary>
        /// Remote source wasn't reachable, please try again later
        /// </summary>
        NotReachable,

        /// <summary>
        /// File download is finished but the checksum find the file to be corrupt
        /// </summary>
        ChecksumError,

        /// <summary>
        /// The download is finished and i am verifying the downloaded file with the provided checksum
        /// </summary>
        Finishing,

        /// <summary>
        /// The file was downloaded and verified
        /// </summary>
        Finished
    }
}
