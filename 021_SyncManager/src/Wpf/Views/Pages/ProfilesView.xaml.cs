/*
 * Code-behind that only loads the profile list page's XAML.
 */
using System.Windows.Controls;

namespace SyncManager.Wpf.Views.Pages;

public partial class ProfilesView : UserControl
{
    public ProfilesView() => InitializeComponent();
}
