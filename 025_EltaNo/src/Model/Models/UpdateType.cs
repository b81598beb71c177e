namespace EltaNo.Model.Models
{
    /// <summary>
    /// Tells the caller whether to open the returned Uri or let the library download the file.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// The update has to be opened with a certain app, therefore it must be opened using a Uri
        /// </summary>
        Redirect,

        /// <summary>
        /// The update is downloadable by this library
        /// </summary>
        DirectDownload,
    }
}
