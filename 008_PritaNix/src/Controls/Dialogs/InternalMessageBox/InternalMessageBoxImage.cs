/*
 * Lists the icons a message box can show; None shows no image.
 */
namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    public enum InternalMessageBoxImage
    {
        Ok,
        Warning,
        Error,
        Question,
        Info,
        None

    }
}
