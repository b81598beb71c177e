/*
 * Holds a validation exception that keeps its messages as a list and also joins them with newlines
 * into Message, plus a record that bundles a profile with its comparison and plan.
 */
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Application;

public sealed class SyncValidationException : Exception
{
    public SyncValidationException(IReadOnlyList<string> errors) : base(string.Join(Environment.NewLine, errors))
    {
        Errors = errors;
    }

    public IReadOnlyList<string> Errors { get; }
}

public sealed record CompareOutcome(SyncProfile Profile, ComparisonResult Comparison, SyncPlan Plan);
