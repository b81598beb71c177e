using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>Configuração de uma sincronização — o que sincronizar e como.</summary>
public sealed class SyncProfile
{
    public int Id { get; set; }
    public string Name { get; set; } = "Sem nome";
    public string SourcePath { get; set; } = "";
    public string TargetPath { get; set; } = "";
    public SyncMethod Method { get; set; } = SyncMethod.MirrorSourceToTarget;
    public bool IncludeSubfolders { get; set; } = true;

    public bool PreserveTimestamps { get; set; } = true;
    public bool PreserveAttributes { get; set; } = true;

    /// <summary>Margem para diferenças de hora entre FAT, exFAT, redes e Linux na origem/destino.</summary>
    public int TimestampToleranceSeconds { get; set; } = 2;

    public bool VerifyContentByHash { get; set; }

    /// <summary>Calcula o SHA-256 também da cópia ao verificar, obrigando leitura do destino a partir do disco.</summary>
    public bool VerifyCopyByHash { get; set; }
    public bool IncludeHidden { get; set; } = true;

    /// <summary>System é o bit que esconde itens de sistema (Thumbs.db, $RECYCLE.BIN) — pouco útil num backup.</summary>
    public bool IncludeSystem { get; set; }
    public bool ContinueOnError { get; set; } = true;
    public bool ConfirmDeletes { get; set; } = true;

    public bool BackupBeforeOverwrite { get; set; } = true;
    public DeleteStrategy DeleteStrategy { get; set; } = DeleteStrategy.SafetyFolder;
    public string? SafetyFolderPath { get; set; }

    /// <summary>Padrões .gitignore: uma linha por padrão, prefixo \ ancora na raiz.</summary>
    public List<string> ExcludePatterns { get; set; } = [];
    public List<string> IncludePatterns { get; set; } = [];
    public bool FilterCaseSensitive { get; set; }
    /// <summary>
    /// Zero is the default; the shown code gives it no other meaning.
    /// </summary>
    public int MaxParallelFileOperations { get; set; }

    /// <summary>Ao desligar, os padrões viram igualdade exata do nome ou do caminho, sem * nem ?.</summary>
    public bool FilterWildcards { get; set; } = true;

    /// <summary>Falhas transitórias de UNC, redes instáveis e leituras bloqueadas voltam a tentar antes de entrarem nos erros.</summary>
    public int TransientRetryCount { get; set; } = 2;
    /// <summary>
    /// Wait between attempts; with 2 retries and 1000 ms a failing file costs at least two extra
    /// seconds before it is reported.
    /// </summary>
    public int TransientRetryDelayMs { get; set; } = 1000;

    /// <summary>Acima desta fração da origem para vir a excluir, a execução pede confirmação antes de começar.</summary>
    public double MassDeleteThreshold { get; set; } = 0.3;

    public SyncProfile Clone()
    {
        // MemberwiseClone copies the list references, so both pattern lists are rebuilt here;
        // without this, editing the clone's filters would change the original profile too.
        var copy = (SyncProfile)MemberwiseClone();
        copy.ExcludePatterns = new(ExcludePatterns);
        copy.IncludePatterns = new(IncludePatterns);
        return copy;
    }
}
