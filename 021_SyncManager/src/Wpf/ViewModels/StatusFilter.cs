/*
 * Pairs a display label with a predicate that tests each ItemRow.
 */
using System;

namespace SyncManager.Wpf.ViewModels;
public sealed record StatusFilter(string Label, Func<ItemRow, bool> Predicate);
