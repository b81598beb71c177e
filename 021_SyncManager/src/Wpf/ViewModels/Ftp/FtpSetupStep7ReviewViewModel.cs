/*
 * Immutable records group label-value lines, optionally flagged as warnings, into titled sections
 * that each carry an edit step number.
 */
using System.Collections.Generic;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed record ReviewLine(string Label, string Value, bool IsWarning = false);
public sealed record ReviewSection(string Title, int EditStep, IReadOnlyList<ReviewLine> Lines);
