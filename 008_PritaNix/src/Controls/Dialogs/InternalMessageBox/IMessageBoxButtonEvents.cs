/*
 * Declares the callback type and event that a hosted control uses to report the chosen message box
 * result.
 */
using System.Windows;

namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    public delegate void OnButtonClicked(MessageBoxResult result);

    public interface IMessageBoxButtonEvents
    {
        event OnButtonClicked OnButtonClicked;
    }
}
