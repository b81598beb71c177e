/*
 * Option records pairing schedule values with their display labels.
 */
using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels;

public sealed record KindOption(ScheduleKind Kind, string Label);

public sealed record DayOfMonthOption(int Value, string Label);
