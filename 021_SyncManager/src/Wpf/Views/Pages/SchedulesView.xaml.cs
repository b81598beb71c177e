/*
 * Code-behind that only loads the schedules page's XAML.
 */
using System.Windows.Controls;

namespace SyncManager.Wpf.Views.Pages;

public partial class SchedulesView : UserControl
{
    public SchedulesView() => InitializeComponent();
}
