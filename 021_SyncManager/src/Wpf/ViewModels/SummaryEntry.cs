/*
 * Labelled value text with a brush; icon key and row selector default to null.
 */
using System;
using System.Windows.Media;

namespace SyncManager.Wpf.ViewModels;
public sealed record SummaryEntry(
    string Label,
    string Value,
    Brush Brush,
    string? IconKey = null,
    Func<ItemRow, bool>? Select = null);
