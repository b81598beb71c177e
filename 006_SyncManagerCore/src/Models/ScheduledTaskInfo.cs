namespace SyncManager.Core.Models;

/// <summary>O que o Task Scheduler sabe da tarefa hoje: horários e o resultado da última execução.</summary>
public sealed record ScheduledTaskInfo(
    bool Exists,
    bool Enabled,
    DateTimeOffset? NextRun,
    DateTimeOffset? LastRun,
    int? LastResult,
    string State)
{
    /// <summary>
    /// A single shared value for a task that is not registered; it has no dates and no result.
    /// </summary>
    public static readonly ScheduledTaskInfo Missing = new(false, false, null, null, null, "Não registrada");
}
