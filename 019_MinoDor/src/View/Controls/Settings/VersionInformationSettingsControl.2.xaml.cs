/*
 * This part of the version information settings control only loads its XAML layout in the
 * constructor.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
    /// <summary>
    /// Interaction logic for VersionInformationSettingsControl.xaml
    /// </summary>
    public partial class VersionInformationSettingsControl
    {
        public VersionInformationSettingsControl()
        {
            InitializeComponent();
        }
    }
}
