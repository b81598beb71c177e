/*
 * Three navigation targets, each with a bindable command, an active flag and a Publish method;
 * every property is settable, including the commands.
 */
using System.Windows.Input;

namespace SyncManager.Interfaces.ViewModels
{
    public interface INavigationViewModel
    {
        ICommand ShowDashboardViewCommand { get; set; }
        ICommand ShowFAQViewCommand { get; set; }
        ICommand ShowSettingsViewCommand { get; set; }

        bool IsDashboardViewActive { get; set; }
        bool IsFAQViewActive { get; set; }
        bool IsSettingsViewActive { get; set; }

        void PublishShowDashboardView();
        void PublishShowFAQView();
        void PublishShowSettingsView();
    }
}
