/*
 * Pairs a comparison strategy value with its display label.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed record StrategyOption(FtpComparisonStrategy Value, string Label);
