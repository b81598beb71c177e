/*
 * Holds a flat audit record of one sync run, filled by From with the paths and method from the
 * plan and with the timestamps, status, counters, message and safety folder from the execution
 * result. Duration is computed from the two timestamps on each read instead of being stored, so it
 * always matches them.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Representa um registro permanente de execução para auditoria.
/// </summary>
public sealed class ExecutionHistory
{
    public long Id { get; set; }
    /// <summary>
    /// Null when the run had no saved profile, meaning a profile Id of zero or less.
    /// </summary>
    public int? ProfileId { get; set; }
    public string ProfileName { get; set; } = "";
    public string SourcePath { get; set; } = "";
    public string TargetPath { get; set; } = "";
    public SyncMethod Method { get; set; }
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset FinishedAt { get; set; }
    /// <summary>
    /// For example, a start of 10:00:00 and a finish of 10:00:45 give 45 seconds.
    /// </summary>
    public TimeSpan Duration => FinishedAt - StartedAt;
    public ExecutionStatus Status { get; set; }

    public int FilesCompared { get; set; }
    public int FilesCopied { get; set; }
    public int FilesUpdated { get; set; }
    public int FilesDeleted { get; set; }
    public int FilesSkipped { get; set; }
    public int Conflicts { get; set; }
    public int Errors { get; set; }
    public int Warnings { get; set; }
    public long BytesTransferred { get; set; }
    public string? Message { get; set; }
    public string? SafetyFolder { get; set; }

    /// <summary>
    /// Fabrica uma instância de histórico baseando-se em um plano e no resultado da execução.
    /// </summary>
    public static ExecutionHistory From(SyncProfile profile, SyncPlan plan, ExecutionResult r)
    {
        // A profile whose Id is zero or less counts as an ad-hoc comparison: ProfileId becomes
        // null and the name becomes the fixed label instead of profile.Name.
        return new ExecutionHistory
        {
            ProfileId = profile.Id > 0 ? profile.Id : null,
            ProfileName = profile.Id > 0 ? profile.Name : "(comparação manual)",
            SourcePath = plan.SourceRoot,
            TargetPath = plan.TargetRoot,
            Method = plan.Method,
            StartedAt = r.StartedAt,
            FinishedAt = r.FinishedAt,
            Status = r.Status,
            FilesCompared = r.FilesCompared,
            FilesCopied = r.FilesCopied,
            FilesUpdated = r.FilesUpdated,
            FilesDeleted = r.FilesDeleted,
            FilesSkipped = r.FilesSkipped,
            Conflicts = r.Conflicts,
            Errors = r.Errors,
            Warnings = r.Warnings,
            BytesTransferred = r.BytesTransferred,
            Message = r.Message,
            SafetyFolder = r.SafetyFolder,
        };
    }
}
