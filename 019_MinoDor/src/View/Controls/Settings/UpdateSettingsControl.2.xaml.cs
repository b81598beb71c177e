/*
 * This part of the update settings control only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
    /// <summary>
    /// Interaction logic for UpdateSettingsControl.xaml
    /// </summary>
    public partial class UpdateSettingsControl
    {
        public UpdateSettingsControl()
        {
            InitializeComponent();
        }
    }
}
