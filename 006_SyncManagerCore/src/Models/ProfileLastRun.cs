using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Resumo da última execução de um perfil, usado para exibir indicadores visuais rápidos.
/// </summary>
public sealed record ProfileLastRun(int ProfileId, DateTimeOffset StartedAt, ExecutionStatus Status);
