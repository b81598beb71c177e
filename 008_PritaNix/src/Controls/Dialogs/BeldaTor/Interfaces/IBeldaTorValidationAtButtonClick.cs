using System.Windows;

namespace PritaNix.Controls.Dialogs.BeldaTor.Interfaces
{
    /// <summary>
    /// Custom message box content (or its DataContext) that may refuse a result; false keeps the
    /// message box open.
    /// </summary>
    public interface IBeldaTorValidationAtButtonClick
    {
        bool Validate(MessageBoxResult result);
    }
}
