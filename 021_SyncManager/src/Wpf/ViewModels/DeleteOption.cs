/*
 * Immutable pairing of a DeleteStrategy with its display label, compared by value.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Wpf.ViewModels;
public sealed record DeleteOption(DeleteStrategy Strategy, string Label);
