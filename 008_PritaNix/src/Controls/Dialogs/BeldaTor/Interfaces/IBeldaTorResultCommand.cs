namespace PritaNix.Controls.Dialogs.BeldaTor.Interfaces
{
    /// <summary>
    /// Raised by custom content when one of its own buttons decides the result.
    /// </summary>
    public delegate void ButtonClicked(object sender, MessageBoxResultArgs e);

    /// <summary>
    /// Custom message box content (or its DataContext) that supplies its own buttons; the
    /// standard buttons are hidden while it is shown.
    /// </summary>
    public interface IBeldaTorResultCommand
    {
        event ButtonClicked ButtonClicked;
    }
}
