/*
 * Code-behind for the online registration page. It binds to the view model taken from the
 * container and rebinds when a replacement is announced. In the designer it stops right after
 * loading the layout, so the container is never touched there. Once loaded, it moves keyboard
 * focus to the first-name box.
 */
using AlbeLix.Helper;
using PrinoTia.View.Controls;
using PrinoTia.ViewModel.Factories;
using PrinoTia.ViewModel.Interfaces.Pages;
using PrinoTia.ViewModel.ViewModels.Default.Pages;
using System.Windows;
using System.Windows.Controls;

namespace PrinoTia.View.Views.Default.Pages
{
    /// <summary>
    /// Interaktionslogik für OnlineRegistrationView.xaml
    /// </summary>
    public partial class OnlineRegistrationView : UserControl
    {
        public OnlineRegistrationView()
        {
            InitializeComponent();

            if (DebugHelper.IsDesignTime())
                return;

            DataContext = PrinoTiaVMContainer.Get<IOnlineRegistrationViewModel>();

            // From here on, each new instance added for this interface becomes the DataContext.
            PrinoTiaVMContainer.RegisterForChanges<IOnlineRegistrationViewModel>(ViewModelChanged);
        }

        private void ViewModelChanged(ViewModelEventEnum arg1, object arg2)
        {
            switch (arg1)
            {
                case ViewModelEventEnum.Added:
                    this.DataContext = arg2;
                    break;

                // A removal leaves the current view model bound.
                case ViewModelEventEnum.Removed:
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception from focusing is swallowed, so a focus failure cannot break loading
            // the page.
            try
            {
                FirstNameTextBox.Focus();
            }
            catch
            {
            }
        }
    }
}
