/*
 * Implementation of the navigation view-model interface in which the commands and the active-view
 * flags are plain auto-properties. Its three publish methods have empty bodies, so calling them
 * sends nothing and changes no flag.
 */
using System.Windows.Input;
using SyncManager.Interfaces.ViewModels;

namespace SyncManager.ViewModel.Mocks
{
    public class MockNavigationViewModel : INavigationViewModel
    {

        /// <summary>
        /// These commands stay null unless a caller assigns them.
        /// </summary>
        public ICommand ShowDashboardViewCommand { get; set; }
        public ICommand ShowFAQViewCommand { get; set; }
        public ICommand ShowSettingsViewCommand { get; set; }
        public bool IsDashboardViewActive { get; set; }
        public bool IsFAQViewActive { get; set; }
        public bool IsSettingsViewActive { get; set; }

        public void PublishShowDashboardView()
        {
            ;
        }
        public void PublishShowFAQView()
        {
            ;
        }

        public void PublishShowSettingsView()
        {
            ;
        }
    }
}
