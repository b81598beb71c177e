/*
 * Pairs a SyncMethod value with label and description text; record equality compares all three.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Wpf.ViewModels;

public sealed record MethodOption(SyncMethod Method, string Label, string Description);
