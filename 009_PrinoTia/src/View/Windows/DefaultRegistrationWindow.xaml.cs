using System.Windows;

namespace PrinoTia.View.Windows
{
    /// <summary>
    /// Shows the registration page named by IRegistrationViewModel.SelectedView.
    /// </summary>
    public partial class DefaultRegistrationWindow : Window
    {
        public DefaultRegistrationWindow()
        {
            InitializeComponent();
        }
    }
}
