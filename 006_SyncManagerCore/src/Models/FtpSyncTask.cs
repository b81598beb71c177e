using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Tarefa de mapeamento de sincronização de diretórios atrelados a uma conexão colaborativa.
/// Define se é upload, download ou bidirecional (com agente de resolução).
/// </summary>
public class FtpSyncTask
{
    /// <summary>
    /// Identificador único da tarefa .
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Nome da tarefa .
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Descrição e objetivo da tarefa .
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Referência à conexão colaborativa .
    /// </summary>
    public Guid ConnectionProfileId { get; set; }

    /// <summary>
    /// Pasta local de origem (ou destino no caso de download) .
    /// </summary>
    public string SourceLocalPath { get; set; } = string.Empty;

    /// <summary>
    /// Pasta remota destino/origem .
    /// </summary>
    public string TargetRemotePath { get; set; } = string.Empty;

    /// <summary>
    /// Método de espelhamento .
    /// </summary>
    public FtpSyncMethod Method { get; set; } = FtpSyncMethod.UpdateTarget;

    /// <summary>
    /// Arquivos e diretórios selecionados para execução pelo usuário (caminhos relativos).
    /// </summary>
    public List<string> IncludedRelativePaths { get; set; } = new();

    /// <summary>
    /// Diretórios ou arquivos excluídos por sub-seleção .
    /// </summary>
    public List<string> ExcludedRelativePaths { get; set; } = new();

    /// <summary>
    /// Padrões Regex/Glob adicionais de exclusão (ex: *.tmp, .env*).
    /// </summary>
    public List<string> ExclusionPatterns { get; set; } = new();

    /// <summary>
    /// Solicitar revisão/checklist antes do deploy em lote .
    /// </summary>
    public bool RequireChecklistApproval { get; set; } = true;

    /// <summary>
    /// Criar cópia remota para arquivos antigos antes da sobrescrita .
    /// </summary>
    public bool BackupBeforeOverwrite { get; set; }

    /// <summary>
    /// Se verdadeiro, bloqueia comandos DELE do servidor remoto .
    /// </summary>
    public bool ProhibitRemoteDeletions { get; set; } = true;

    /// <summary>
    /// Se verdadeiro, grava via download temporário seguido de renomeio atômico seguro.
    /// </summary>
    public bool UseAtomicUpload { get; set; } = true;

    /// <summary>
    /// Alias over UseAtomicUpload with no storage of its own; writing either name changes both.
    /// </summary>
    public bool SafeDeploy
    {
        get => UseAtomicUpload;
        set => UseAtomicUpload = value;
    }

    /// <summary>
    /// Endpoint URL de Webhook disparado ao concluir (JSON queue ou notificação).
    /// </summary>
    public string? WebhookUrl { get; set; }

    /// <summary>
    /// Alias over WebhookUrl; both names always return the same value.
    /// </summary>
    public string? PostSyncWebhookUrl
    {
        get => WebhookUrl;
        set => WebhookUrl = value;
    }

    /// <summary>
    /// Esquema JSON enviado (Discord, Slack ou Teams).
    /// </summary>
    public FtpWebhookType WebhookType { get; set; } = FtpWebhookType.None;

    /// <summary>
    /// Notificar via webhook ao final da execução (sucesso ou falha).
    /// </summary>
    public bool NotifyOnCompletion { get; set; }

    /// <summary>
    /// Criar arquivo temporário flag no destino durante o uploader.
    /// </summary>
    public bool EnableMaintenanceMode { get; set; }

    /// <summary>
    /// Nome do Flag de bloqueio do diretório quando em modo manutenção .
    /// </summary>
    public string? MaintenanceFileName { get; set; }

    /// <summary>
    /// Framework selecionado para preencher padrões de exclusão automáticos .
    /// </summary>
    public WebFrameworkPreset FrameworkPreset { get; set; } = WebFrameworkPreset.None;

    /// <summary>
    /// Algoritmo de algoritmo de comparação incremental por arquivos alterados .
    /// </summary>
    public FtpComparisonStrategy ComparisonStrategy { get; set; } = FtpComparisonStrategy.SizeAndTimestamp;

    /// <summary>
    /// Janela em segundos para não apontar divergência por skew de clock/relógio NTP.
    /// </summary>
    public int TimestampToleranceSeconds { get; set; } = 2;

    /// <summary>
    /// Limite máximo de deleção percentual do remoto para cancelar check automático de segurança .
    /// </summary>
    public double MaxRemoteDeletePercentage { get; set; } = 0.30;

    /// <summary>
    /// Se verdadeiro, bloqueia a execução automática se houver exclusões remotas.
    /// </summary>
    public bool RequireExplicitChecklistConfirmation { get; set; }

    /// <summary>
    /// Método de sincronização ( alias apontando para Method ).
    /// </summary>
    public FtpSyncMethod SyncMethod
    {
        get => Method;
        set => Method = value;
    }

    /// <summary>
    /// Padrões Glob adicionais de exclusão.
    /// </summary>
    public List<string> ExcludePatterns
    {
        // Returns the same list instance as ExclusionPatterns, so adding to one adds to the other,
        // and assigning here replaces the list behind both names.
        get => ExclusionPatterns;
        set => ExclusionPatterns = value;
    }

    /// <summary>
    /// Data e hora UTC de criação .
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Última execução .
    /// </summary>
    public DateTime? LastExecutedAt { get; set; }

    /// <summary>
    /// Copies keep the same Id and creation time. The three path and pattern lists are copied with
    /// ToList so editing the clone's lists never alters the original task's lists.
    /// </summary>
    public FtpSyncTask Clone()
    {
        // Alias properties (SafeDeploy, PostSyncWebhookUrl, SyncMethod, ExcludePatterns) are left
        // out on purpose: they read and write the backing members copied here, so setting them too
        // would copy the same value twice.
        return new FtpSyncTask
        {
            Id = Id,
            Name = Name,
            Description = Description,
            ConnectionProfileId = ConnectionProfileId,
            SourceLocalPath = SourceLocalPath,
            TargetRemotePath = TargetRemotePath,
            Method = Method,
            IncludedRelativePaths = IncludedRelativePaths.ToList(),
            ExcludedRelativePaths = ExcludedRelativePaths.ToList(),
            ExclusionPatterns = ExclusionPatterns.ToList(),
            RequireChecklistApproval = RequireChecklistApproval,
            BackupBeforeOverwrite = BackupBeforeOverwrite,
            ProhibitRemoteDeletions = ProhibitRemoteDeletions,
            UseAtomicUpload = UseAtomicUpload,
            WebhookUrl = WebhookUrl,
            WebhookType = WebhookType,
            NotifyOnCompletion = NotifyOnCompletion,
            EnableMaintenanceMode = EnableMaintenanceMode,
            MaintenanceFileName = MaintenanceFileName,
            FrameworkPreset = FrameworkPreset,
            ComparisonStrategy = ComparisonStrategy,
            TimestampToleranceSeconds = TimestampToleranceSeconds,
            MaxRemoteDeletePercentage = MaxRemoteDeletePercentage,
            RequireExplicitChecklistConfirmation = RequireExplicitChecklistConfirmation,
            CreatedAt = CreatedAt,
            LastExecutedAt = LastExecutedAt,
        };
    }
}
