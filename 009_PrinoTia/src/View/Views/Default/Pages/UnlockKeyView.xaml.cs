/*
 * Code-behind for the unlock key page. It binds to the container's unlock key view model and
 * rebinds whenever a new one is added. Unlike the online registration page, it does no design-time
 * check before using the container.
 */
using AlbeLix.Helper;
using PrinoTia.ViewModel.Factories;
using PrinoTia.ViewModel.Interfaces.Pages;
using System.Windows.Controls;

namespace PrinoTia.View.Views.Default.Pages
{
    /// <summary>
    /// Interaktionslogik für UnlockKeyView.xaml
    /// </summary>
    public partial class UnlockKeyView : UserControl
    {
        public UnlockKeyView()
        {
            InitializeComponent();
            DataContext = PrinoTiaVMContainer.Get<IUnlockKeyViewModel>();
            PrinoTiaVMContainer.RegisterForChanges<IUnlockKeyViewModel>(ViewModelChanged);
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
    }
}
