namespace SyncManager.Core.Models;

/// <summary>
/// Detalhe de uma ação individual registrada dentro de uma execução (para log).
/// </summary>
public sealed record ExecutionHistoryItem(
    long ExecutionId,
    string OperationType,
    string RelativePath,
    string Outcome,
    string? Message,
    long Bytes);
