/*
 * Loads the execution page's XAML and has no behaviour of its own.
 */
using System.Windows.Controls;

namespace SyncManager.Wpf.Views.Pages;

public partial class ExecutionView : UserControl
{
    public ExecutionView() => InitializeComponent();
}
