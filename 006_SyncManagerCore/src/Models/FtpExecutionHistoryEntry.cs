using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Representa o resumo e detalhamento estatístico de uma execução de deploy FTP.
/// </summary>
public class FtpExecutionHistoryEntry
{
    /// <summary>
    /// Identificador único da execução .
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Referência à tarefa de sincronização executada .
    /// </summary>
    public Guid TaskId { get; set; }

    /// <summary>
    /// Nome da tarefa executada (congelado para histórico) .
    /// </summary>
    public string TaskName { get; set; } = string.Empty;

    /// <summary>
    /// Perfil de conexão usado .
    /// </summary>
    public string ConnectionName { get; set; } = string.Empty;

    /// <summary>
    /// Data e hora UTC da execução.
    /// </summary>
    public DateTime ExecutedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Status consolidado .
    /// </summary>
    public FtpExecutionStatus Status { get; set; }

    /// <summary>
    /// Quantidade total de arquivos processados .
    /// </summary>
    public int TotalFiles { get; set; }

    /// <summary>
    /// Quantidade transferida com êxito .
    /// </summary>
    public int ProcessedFiles { get; set; }

    /// <summary>
    /// Quantidade falhada .
    /// </summary>
    public int FailedFiles { get; set; }

    /// <summary>
    /// Volume total enviado ou baixado .
    /// </summary>
    public long TotalBytesTransferred { get; set; }

    /// <summary>
    /// Tempo total transcorrido .
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Detalhes dos arquivos manipulados nesta corrida.
    /// </summary>
    public List<FtpExecutionFileRecord> FilesAffected { get; set; } = new();

    /// <summary>
    /// Mensagem de erro global se a execução abortar abruptamente.
    /// </summary>
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Registro auditado da ação executada sobre um arquivo específico.
/// </summary>
public class FtpExecutionFileRecord
{
    /// <summary>
    /// Caminho relativo .
    /// </summary>
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// Ação ocorrida .
    /// </summary>
    public FtpPlannedAction Action { get; set; }

    /// <summary>
    /// Se foi concluído .
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Tamanho transferido em bytes.
    /// </summary>
    public long Bytes { get; set; }

    /// <summary>
    /// Texto opcional da falha.
    /// </summary>
    public string? Error { get; set; }
}
