using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Agrupa arquivos/pastas para sub-seleção e preenche o checklist de publicação.
/// </summary>
public class FtpChecklistItem
{
    /// <summary>
    /// Caminho relativo comum (usado para filtrar).
    /// </summary>
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// Caminho total local.
    /// </summary>
    public string LocalFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Caminho total remoto.
    /// </summary>
    public string RemoteFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Ação planejada .
    /// </summary>
    public FtpPlannedAction ProposedAction { get; set; }

    /// <summary>
    /// Tamanho estimado em bytes.
    /// </summary>
    public long FileSizeBytes { get; set; }

    /// <summary>
    /// Data do arquivo local (LastWriteTimeUtc).
    /// </summary>
    public DateTime LocalModifiedTime { get; set; }

    /// <summary>
    /// Data no servidor remoto (se aplicável).
    /// </summary>
    public DateTime? RemoteModifiedTime { get; set; }

    /// <summary>
    /// Permite ao usuário desmarcar fatlmente arquivos específicos no checkbox.
    /// </summary>
    public bool IsSelected { get; set; } = true;

    /// <summary>
    /// Motivo de escolha da ação (ex: "Arquivo local mais novo em 4 horas").
    /// </summary>
    public string? StatusReason { get; set; }
}
