using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Relatório individual de passo do pipeline de diagnóstico de conexão e autenticação.
/// </summary>
public class FtpDiagnosticResult
{
    /// <summary>
    /// Identificador do passo.
    /// </summary>
    public FtpDiagnosticStep Step { get; set; }

    /// <summary>
    /// Status de finalização do passo.
    /// </summary>
    public FtpDiagnosticStepStatus Status { get; set; }

    /// <summary>
    /// Título legível em português.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Descrição detalhada do passo.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Detalhes técnicos log retornados (banner, PWD output).
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// Tempo decorrido desde o início da verificação neste passo.
    /// </summary>
    public long ElapsedMilliseconds { get; set; }
}
