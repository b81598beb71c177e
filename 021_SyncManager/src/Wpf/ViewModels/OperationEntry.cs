/*
 * Immutable display row holding an operation's time, file, status text and status brush.
 */
namespace SyncManager.Wpf.ViewModels;

using System.Windows;
using System.Windows.Media;

public sealed record OperationEntry(
    string Time,
    string Operation,
    string File,
    string Status,
    string StatusKey,
    Brush StatusBrush);
