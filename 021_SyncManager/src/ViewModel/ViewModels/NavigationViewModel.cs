/*
 * Publishes a view message and its matching sub-section message for each of the three navigation
 * commands, and keeps three active flags. The flags are set only by the IShowViewMessage
 * subscription, so they follow a view requested from anywhere, not just from these commands.
 */
using System.Windows.Input;
using AlbeLix.Commands;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Navigation;
using SyncManager.ViewModel.Base;

namespace SyncManager.ViewModel.ViewModels
{
    /// <summary>
    /// The main navigation: each command shows its view and sub-section, and the active flags follow
    /// the view that is shown, whoever asked for it.
    /// </summary>
    public class NavigationViewModel : SyncManagerBaseViewModel, INavigationViewModel
    {
        /// <summary>
        /// Only the dashboard is active at start, matching MainViewModel's initial sync-job view.
        /// </summary>
        private bool _isDashboardViewActive = true;
        private bool _isFAQViewActive;
        private bool _isSettingsViewActive;

        public ICommand ShowDashboardViewCommand { get; set; }
        public ICommand ShowFAQViewCommand { get; set; }
        public ICommand ShowSettingsViewCommand { get; set; }

        public bool IsDashboardViewActive
        {
            get => _isDashboardViewActive;
            set => SetProperty(ref _isDashboardViewActive, value);
        }

        public bool IsFAQViewActive
        {
            get => _isFAQViewActive;
            set => SetProperty(ref _isFAQViewActive, value);
        }

        public bool IsSettingsViewActive
        {
            get => _isSettingsViewActive;
            set => SetProperty(ref _isSettingsViewActive, value);
        }

        public NavigationViewModel(ICytaLin log, IMessageHub messageHub) : base(log, messageHub)
        {
            // The commands ignore their parameter.
            ShowDashboardViewCommand = new RelayCommand(o => PublishShowDashboardView());
            ShowFAQViewCommand = new RelayCommand(o => PublishShowFAQView());
            ShowSettingsViewCommand = new RelayCommand(o => PublishShowSettingsView());
            // Each message sets all three flags, so a view name matching none of them clears all
            // three.
            Subscribe<IShowViewMessage>(msg =>
            {
                // The creation wizard belongs to the dashboard.
                IsDashboardViewActive = msg.ViewName == new ShowSyncJobViewMessage().ViewName
                                        || msg.ViewName == new ShowSyncJobCreationViewMessage().ViewName;
                IsFAQViewActive = msg.ViewName == new ShowFAQViewMessage().ViewName;
                IsSettingsViewActive = msg.ViewName == new ShowSettingsViewMessage().ViewName;
            });
        }

        public void PublishShowDashboardView()
        {
            // View first, then sub-section; MainViewModel handles each message separately, so both
            // are needed to change both of its properties.
            Publish(new ShowSyncJobViewMessage());
            Publish(new ShowSyncJobSubSectionMessage());
        }

        public void PublishShowFAQView()
        {
            Publish(new ShowFAQViewMessage());
            Publish(new ShowFAQSubSectionMessage());
        }

        public void PublishShowSettingsView()
        {
            Publish(new ShowSettingsViewMessage());
            Publish(new ShowSettingsSubSectionMessage());
        }
    }
}
