namespace PritaNix.Controls.Dialogs.BeldaTor.Enums
{
    /// <summary>
    /// Image shown beside the text. None shows no image; Info is the default and Information
    /// shows the same image.
    /// </summary>
    public enum BeldaTorImage
    {
        None,
        Info,
        Information,
        Ok,
        Question,
        Warning,
        Error
    }
}
