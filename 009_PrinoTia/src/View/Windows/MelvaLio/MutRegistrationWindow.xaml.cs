using System.Windows;

namespace PrinoTia.View.Windows.MelvaLio
{
    /// <summary>
    /// Shows the registration page named by IRegistrationViewModel.SelectedView. The MelvaLio edition registers offline when it is closed.
    /// </summary>
    public partial class MutRegistrationWindow : Window
    {
        public MutRegistrationWindow()
        {
            InitializeComponent();
        }
    }
}
