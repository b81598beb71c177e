using WellaNia.ViewModel.ViewModels;

namespace WellaNia.View.Views
{
    /// <summary>
    ///     Interaction logic for SpecialView.xaml
    /// </summary>
    public partial class SpecialView
    {
        /// <summary>
        /// Its DataContext, a SpecialViewModel, is created in its own XAML.
        /// </summary>
        public SpecialView()
        {
            this.InitializeComponent();
        }
    }
}
