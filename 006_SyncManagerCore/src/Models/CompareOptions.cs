namespace SyncManager.Core.Models;

/// <summary>
/// Parâmetros da comparação (fase read-only).
/// </summary>
/// <param name="SourceRoot">Pasta-raiz de origem.</param>
/// <param name="TargetRoot">Pasta-raiz de destino.</param>
/// <param name="TimestampTolerance">Tolerância para considerar dois timestamps iguais (absorve imprecisão de FAT/exFAT e gravadores antigos).</param>
/// <param name="VerifyContentByHash">Se true, desempata arquivos de mesmo tamanho e data calculando um hash de conteúdo.</param>
/// <param name="MaxDegreeOfParallelism">Paralelismo máximo do walker.</param>
public sealed record CompareOptions(
    string SourceRoot,
    string TargetRoot,
    TimeSpan TimestampTolerance,
    bool VerifyContentByHash,
    int MaxDegreeOfParallelism = 4);
