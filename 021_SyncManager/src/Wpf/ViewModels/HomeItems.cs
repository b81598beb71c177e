/*
 * Display-only rows for the home screen: a profile card built from a profile and its optional last
 * run, and an activity entry for a local or FTP execution. Each value is turned into display text
 * or a brush once, when the object is created.
 */
using System.Windows;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.ViewModels;

public sealed class HomeProfileItem
{
    public HomeProfileItem(SyncProfile profile, ProfileLastRun? lastRun)
    {
        Profile = profile;
        Id = profile.Id;
        Name = profile.Name;
        SourcePath = profile.SourcePath;
        TargetPath = profile.TargetPath;
        MethodText = Presentation.MethodName(profile.Method);
        // A missing last run shows placeholder text. A present one is converted to local time, for
        // example "07/03/2024 14:05".
        LastRunText = lastRun == null ? "Nunca executado" : lastRun.StartedAt.LocalDateTime.ToString("dd/MM/yyyy HH:mm");
        StatusText = lastRun == null ? "Sem execuções" : Presentation.StatusName(lastRun.Status);
        // A null status means the profile never ran and maps to gray. Any status other than
        // Success or Failed maps to orange.
        StatusBrush = lastRun?.Status switch
        {
            ExecutionStatus.Success => Presentation.Green,
            ExecutionStatus.Failed => Presentation.Red,
            null => Presentation.Gray,
            _ => Presentation.Orange
        };
    }

    public SyncProfile Profile { get; }
    public int Id { get; }
    public string Name { get; }
    public string SourcePath { get; }
    public string TargetPath { get; }
    public string MethodText { get; }
    public string LastRunText { get; }
    public string StatusText { get; }
    public System.Windows.Media.Brush StatusBrush { get; }
}

/// <summary>
/// The init-only defaults describe a local entry with a gray status, so FTP rows must override
/// IsFtp, BadgeText and BadgeBackground.
/// </summary>
public sealed class HomeActivityItem
{
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string Timestamp { get; init; } = "";
    public bool IsFtp { get; init; }
    public string StatusText { get; init; } = "";
    public System.Windows.Media.Brush StatusBrush { get; init; } = Presentation.Gray;
    public string BadgeText { get; init; } = "Local";
    public System.Windows.Media.Brush BadgeBackground { get; init; } = Presentation.Blue;
}
