/*
 * Backs the home dashboard: summary counts, up to five profile cards, the eight most recent
 * activities and a panel for the latest execution. LoadAsync starts seven repository queries at
 * once and waits for all of them before it changes any bound property. It then merges local and
 * FTP history into one list sorted newest first. Every command raises events and does nothing
 * else. Navigation commands raise the general RequestNavigate with the target screen first, and
 * then their own specific event.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Input;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels;

public sealed class HomeViewModel : ObservableObject
{
    private readonly IProfileRepository _profiles;
    private readonly IExecutionHistoryRepository _history;
    private readonly IScheduleRepository _schedules;
    private readonly IFtpConnectionRepository _ftpConnections;
    private readonly IFtpTaskRepository _ftpTasks;
    private readonly IFtpHistoryRepository _ftpHistory;

    /// <summary>
    /// Backing fields for the bound properties below. They are assigned only inside LoadAsync,
    /// through the private setters that raise change notifications.
    /// </summary>
    private int _totalProfiles;
    private int _totalSchedules;
    private int _totalFtpConnections;
    private int _totalFtpTasks;
    private int _totalExecutions;
    private bool _isLoading;
    private bool _hasProfiles;
    private bool _hasActivities;
    private bool _hasLastExecution;
    private string _lastExecutionTitle = "";
    private string _lastExecutionStatus = "";
    private Brush _lastExecutionBrush = Presentation.Gray;
    private string _lastExecutionTime = "";
    private string _lastExecutionDetails = "";

    /// <summary>
    /// These events carry a screen or a profile, and each command raises one of them before the
    /// matching parameterless or specific event further down.
    /// </summary>
    public event Action<AppScreen>? RequestNavigate;
    public event Action<SyncProfile>? RequestCompareProfile;
    public event Action<SyncProfile>? RequestExecuteProfile;
    public event Action? RequestNewProfile;

    public event Action? NewComparisonRequested;
    public event Action? OpenProfilesRequested;
    public event Action? OpenSchedulesRequested;
    public event Action? OpenFtpConnectionsRequested;
    public event Action? OpenFtpTasksRequested;
    public event Action? OpenHistoryRequested;
    public event Action? OpenLogsRequested;
    public event Action? OpenSettingsRequested;
    public event Action? NewProfileRequested;
    public event Action<SyncProfile>? CompareProfileRequested;
    public event Action<SyncProfile>? ExecuteProfileRequested;

    public HomeViewModel(
        IProfileRepository profiles,
        IExecutionHistoryRepository history,
        IScheduleRepository schedules,
        IFtpConnectionRepository ftpConnections,
        IFtpTaskRepository ftpTasks,
        IFtpHistoryRepository ftpHistory)
    {
        _profiles = profiles;
        _history = history;
        _schedules = schedules;
        _ftpConnections = ftpConnections;
        _ftpTasks = ftpTasks;
        _ftpHistory = ftpHistory;

        RecentProfiles = new ObservableCollection<HomeProfileItem>();
        RecentActivities = new ObservableCollection<HomeActivityItem>();

        // Each navigation command raises RequestNavigate first and its specific event second.
        // Subscribers to both see the calls in that order.
        NewComparisonCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.Comparison);
            NewComparisonRequested?.Invoke();
        });
        OpenProfilesCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.Profiles);
            OpenProfilesRequested?.Invoke();
        });
        OpenSchedulesCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.Schedules);
            OpenSchedulesRequested?.Invoke();
        });
        OpenFtpConnectionsCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.FtpConnections);
            OpenFtpConnectionsRequested?.Invoke();
        });
        OpenFtpTasksCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.FtpTasks);
            OpenFtpTasksRequested?.Invoke();
        });
        OpenHistoryCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.History);
            OpenHistoryRequested?.Invoke();
        });
        OpenLogsCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.Logs);
            OpenLogsRequested?.Invoke();
        });
        OpenSettingsCommand = new RelayCommand(() =>
        {
            RequestNavigate?.Invoke(AppScreen.Settings);
            OpenSettingsRequested?.Invoke();
        });
        // Unlike the navigation commands, this one raises no screen change. It only signals that a
        // new profile was requested.
        NewProfileCommand = new RelayCommand(() =>
        {
            RequestNewProfile?.Invoke();
            NewProfileRequested?.Invoke();
        });
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        // Commands with a parameter ignore a null item, so a binding without a data context does
        // nothing instead of raising events with no profile.
        CompareProfileCommand = new RelayCommand<HomeProfileItem>(item =>
        {
            if (item is not null)
            {
                RequestCompareProfile?.Invoke(item.Profile);
                CompareProfileRequested?.Invoke(item.Profile);
            }
        });
        ExecuteProfileCommand = new RelayCommand<HomeProfileItem>(item =>
        {
            if (item is not null)
            {
                RequestExecuteProfile?.Invoke(item.Profile);
                ExecuteProfileRequested?.Invoke(item.Profile);
            }
        });
    }

    public int TotalProfiles { get => _totalProfiles; private set => SetProperty(ref _totalProfiles, value); }
    public int TotalSchedules { get => _totalSchedules; private set => SetProperty(ref _totalSchedules, value); }
    public int TotalFtpConnections { get => _totalFtpConnections; private set => SetProperty(ref _totalFtpConnections, value); }
    public int TotalFtpTasks { get => _totalFtpTasks; private set => SetProperty(ref _totalFtpTasks, value); }
    public int TotalExecutions { get => _totalExecutions; private set => SetProperty(ref _totalExecutions, value); }
    public bool IsLoading { get => _isLoading; private set => SetProperty(ref _isLoading, value); }
    public bool HasProfiles { get => _hasProfiles; private set => SetProperty(ref _hasProfiles, value); }
    public bool HasActivities { get => _hasActivities; private set => SetProperty(ref _hasActivities, value); }
    public bool HasLastExecution { get => _hasLastExecution; private set => SetProperty(ref _hasLastExecution, value); }
    public string LastExecutionTitle { get => _lastExecutionTitle; private set => SetProperty(ref _lastExecutionTitle, value); }
    public string LastExecutionStatus { get => _lastExecutionStatus; private set => SetProperty(ref _lastExecutionStatus, value); }
    public Brush LastExecutionBrush { get => _lastExecutionBrush; private set => SetProperty(ref _lastExecutionBrush, value); }
    public string LastExecutionTime { get => _lastExecutionTime; private set => SetProperty(ref _lastExecutionTime, value); }
    public string LastExecutionDetails { get => _lastExecutionDetails; private set => SetProperty(ref _lastExecutionDetails, value); }

    public ObservableCollection<HomeProfileItem> RecentProfiles { get; }
    public ObservableCollection<HomeActivityItem> RecentActivities { get; }

    public ICommand NewComparisonCommand { get; }
    public ICommand OpenProfilesCommand { get; }
    public ICommand OpenSchedulesCommand { get; }
    public ICommand OpenFtpConnectionsCommand { get; }
    public ICommand OpenFtpTasksCommand { get; }
    public ICommand OpenHistoryCommand { get; }
    public ICommand OpenLogsCommand { get; }
    public ICommand OpenSettingsCommand { get; }
    public ICommand NewProfileCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand CompareProfileCommand { get; }
    public ICommand ExecuteProfileCommand { get; }

    public async Task LoadAsync()
    {
        // A call made while a load is running returns at once. It does not queue a second load, so
        // that refresh is skipped rather than delayed.
        if (IsLoading)
        {
            return;
        }

        IsLoading = true;

        try
        {
            // The queries are started before any await so that they run concurrently. WhenAll then
            // throws if any of them fails, and in that case no property below is changed.
            var profilesTask = _profiles.GetAllAsync();
            var schedulesTask = _schedules.GetAllAsync();
            var ftpConnectionsTask = _ftpConnections.GetAllAsync();
            var ftpTasksTask = _ftpTasks.GetAllAsync();
            var historyTask = _history.ListAsync(limit: 20);
            var ftpHistoryTask = _ftpHistory.ListAsync(limit: 20);
            var lastRunsTask = _history.GetLastRunsAsync();

            await Task.WhenAll(profilesTask, schedulesTask, ftpConnectionsTask, ftpTasksTask, historyTask, ftpHistoryTask, lastRunsTask);

            // Result cannot block here, because every task has already completed once WhenAll
            // returns.
            var profiles = profilesTask.Result;
            var schedules = schedulesTask.Result;
            var ftpConnections = ftpConnectionsTask.Result;
            var ftpTasks = ftpTasksTask.Result;
            var history = historyTask.Result;
            var ftpHistory = ftpHistoryTask.Result;
            var lastRuns = lastRunsTask.Result;

            TotalProfiles = profiles.Count;
            // Only schedules that are enabled and have a trigger are counted. For example, 4
            // schedules of which 1 is disabled and 1 has no trigger gives 2.
            TotalSchedules = schedules.Values.Count(s => s.Enabled && s.HasTrigger);
            TotalFtpConnections = ftpConnections.Count;
            TotalFtpTasks = ftpTasks.Count;
            // Both history queries are capped at 20 rows, so this counts the recent rows loaded,
            // at most 40, and not every execution ever run.
            TotalExecutions = history.Count + ftpHistory.Count;

            RecentProfiles.Clear();
            // The profiles are taken in the order the repository returns them, and only the first
            // five become cards.
            foreach (var profile in profiles.Take(5))
            {
                // When the profile has no entry, lastRun stays null and the card shows that the
                // profile has never run.
                lastRuns.TryGetValue(profile.Id, out var lastRun);
                RecentProfiles.Add(new HomeProfileItem(profile, lastRun));
            }
            HasProfiles = RecentProfiles.Count > 0;

            // Each activity is paired with its time so that local and FTP rows, which store time
            // in different types, can be sorted together.
            var activityItems = new List<(DateTimeOffset TimeoutStamp, HomeActivityItem Item)>();

            foreach (var row in history)
            {
                // Any status other than Success or Failed is shown in orange.
                var brush = row.Status switch
                {
                    ExecutionStatus.Success => Presentation.Green,
                    ExecutionStatus.Failed => Presentation.Red,
                    _ => Presentation.Orange
                };
                // Local rows are sorted by FinishedAt. The subtitle adds copied and updated files,
                // so 3 copied and 2 updated with a duration of 12.34 s gives "5 modificados • … •
                // 12.3s".
                activityItems.Add((
                    row.FinishedAt,
                    new HomeActivityItem
                    {
                        Title = string.IsNullOrWhiteSpace(row.ProfileName) ? "Sincronização Manual" : row.ProfileName,
                        Subtitle = $"{row.FilesCopied + row.FilesUpdated} modificados • {Presentation.Bytes(row.BytesTransferred)} • {row.Duration.TotalSeconds:F1}s",
                        Timestamp = row.FinishedAt.LocalDateTime.ToString("dd/MM/yyyy HH:mm"),
                        StatusText = Presentation.StatusName(row.Status),
                        StatusBrush = brush,
                        IsFtp = false,
                        BadgeText = "Local",
                        BadgeBackground = Presentation.Blue
                    }));
            }

            foreach (var ftpRow in ftpHistory)
            {
                var brush = ftpRow.Status switch
                {
                    FtpExecutionStatus.Success => Presentation.Green,
                    FtpExecutionStatus.Failed => Presentation.Red,
                    _ => Presentation.Orange
                };
                // FTP rows get their own status text with an "FTP:" prefix instead of
                // Presentation.StatusName. Statuses other than the three named ones show as
                // completed.
                var statusStr = ftpRow.Status switch
                {
                    FtpExecutionStatus.Success => "FTP: Sucesso",
                    FtpExecutionStatus.Failed => "FTP: Falhou",
                    FtpExecutionStatus.Cancelled => "FTP: Cancelado",
                    _ => "FTP: Concluído"
                };
                // ExecutedAt is a DateTime, so it is wrapped in a DateTimeOffset, which takes its
                // offset from the value's Kind, to share one sort key with the local rows.
                activityItems.Add((
                    new DateTimeOffset(ftpRow.ExecutedAt),
                    new HomeActivityItem
                    {
                        Title = string.IsNullOrWhiteSpace(ftpRow.TaskName) ? "Tarefa FTP" : ftpRow.TaskName,
                        Subtitle = $"{ftpRow.ProcessedFiles} arquivos • {Presentation.Bytes(ftpRow.TotalBytesTransferred)} • {ftpRow.Duration.TotalSeconds:F1}s",
                        Timestamp = ftpRow.ExecutedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm"),
                        StatusText = statusStr,
                        StatusBrush = brush,
                        IsFtp = true,
                        BadgeText = "FTP",
                        BadgeBackground = Presentation.Purple
                    }));
            }

            RecentActivities.Clear();
            // The list is sorted newest first and only eight entries are kept. For example, 20
            // local and 5 FTP rows yield the eight latest of those 25, whatever their source.
            var sortedActivities = activityItems.OrderByDescending(a => a.TimeoutStamp).Take(8).ToList();
            foreach (var act in sortedActivities)
            {
                RecentActivities.Add(act.Item);
            }
            HasActivities = RecentActivities.Count > 0;

            // The latest-execution panel copies its text from the newest activity, whether local
            // or FTP. With no activity it is hidden and its old text is left in place.
            if (sortedActivities.Count > 0)
            {
                var latest = sortedActivities[0].Item;
                LastExecutionTitle = latest.Title;
                LastExecutionStatus = latest.StatusText;
                LastExecutionBrush = latest.StatusBrush;
                LastExecutionTime = latest.Timestamp;
                LastExecutionDetails = latest.Subtitle;
                HasLastExecution = true;
            }
            else
            {
                HasLastExecution = false;
            }
        }
        catch (Exception ex)
        {
            // Skips the message box when no WPF application is running, as the FTP lists do.
            if (System.Windows.Application.Current != null)
                System.Windows.MessageBox.Show($"Falha ao carregar o painel: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            // The flag is cleared even after a failure, so later refreshes are not blocked by the
            // guard at the top.
            IsLoading = false;
        }
    }
}
