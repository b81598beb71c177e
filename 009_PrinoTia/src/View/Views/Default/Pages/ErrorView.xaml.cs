/*
 * Error page of the registration window. It takes its IErrorViewModel from PrinoTiaVMContainer,
 * where Get yields null while none is stored, and follows later replacements.
 */
using PrinoTia.ViewModel.Factories;
using PrinoTia.ViewModel.Interfaces.Pages;
using System.Windows.Controls;

namespace PrinoTia.View.Views.Default.Pages
{
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            InitializeComponent();
            DataContext = PrinoTiaVMContainer.Get<IErrorViewModel>();
            // Registering for changes lets a later-added IErrorViewModel replace the
            // DataContext set just above.
            PrinoTiaVMContainer.RegisterForChanges<IErrorViewModel>(ViewModelChanged);
        }

        private void ViewModelChanged(ViewModelEventEnum arg1, object arg2)
        {
            switch (arg1)
            {
                case ViewModelEventEnum.Added:
                    // An Added event passes the new view model itself, so it becomes the page's
                    // DataContext; Removed leaves the old one in place.
                    this.DataContext = arg2;
                    break;

                case ViewModelEventEnum.Removed:
                    break;
            }
        }
    }
}
