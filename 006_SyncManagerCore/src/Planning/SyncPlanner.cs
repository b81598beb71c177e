using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Core.Planning;

public sealed class SyncPlanner : ISyncPlanner
{
    /// <summary>
    /// Constrói o plano. <paramref name="knownSyncStates"/> é quantos caminhos a comparação casou com o histórico
    /// de sincronizações deste par (source, target) — indica se já houve uma sincronização antes.
    /// O padrão (0) trata tudo como primeira sincronização (se algum lado tem conteúdo), que é o caso seguro:
    /// nunca propagar "exclusão" de um lado vazio só porque não há histórico.
    /// </summary>
    public SyncPlan Build(ComparisonResult result, SyncProfile profile, int knownSyncStates = 0)
    {
        bool isSync = profile.Method == SyncMethod.Synchronization;
        var warnings = new List<string>();
        var ops = new List<SyncOperation>(result.Items.Count);

        foreach (var item in result.Items)
        {
            ops.Add(PlanItem(item, profile));
        }

        // Advertência de destino vazio (padrões: Mirror).
        string? emptyTargetWarning = null;
        if (profile.Method == SyncMethod.MirrorSourceToTarget && result.SourceEntryCount == 0 && result.TargetEntryCount > 0)
        {
            emptyTargetWarning = "O Source está vazio e o Target não. O Mirror apagaria todo o Target; isso normalmente indica Source errado ou indisponível. Plano bloqueado.";
        }

        // Sincronização é bidirecional: aqui o sinal correspondente é "este par nunca foi sincronizado antes".
        // Um lado com arquivos e o outro vazio, SEM histórico, é uma primeira sincronização — copiar o outro lado
        // para cá é o que se quer, e é seguro: não há "exclusão" a propagar. Com histórico, acontece o oposto: o
        // lado vazio indica pasta errada ou indisponível, e propagar isso apagaria o outro lado todo.
        if (isSync && knownSyncStates > 0 &&
            (result.SourceEntryCount == 0 && result.TargetEntryCount > 0 ||
             result.TargetEntryCount == 0 && result.SourceEntryCount > 0))
        {
            emptyTargetWarning = "Um dos lados está vazio, mas o histórico da última sincronização indica que ele tinha arquivos. Propagar isso apagaria tudo do outro lado; normalmente indica pasta errada ou indisponível. Plano bloqueado.";
        }

        // Resumos de observabilidade (Erros / Ignorados).
        int errors = result.Count(ComparisonStatus.Error);
        if (errors > 0)
        {
            warnings.Add($"{errors} item(ns) não puderam ser lidos e serão ignorados (nenhuma cópia/exclusão será feita sobre eles).");
        }

        if (result.Count(ComparisonStatus.Ignored) > 0)
        {
            warnings.Add($"{result.Count(ComparisonStatus.Ignored)} item(ns) ignorados (ex.: links simbólicos).");
        }

        if (isSync && knownSyncStates == 0 && (result.SourceEntryCount > 0 || result.TargetEntryCount > 0))
        {
            warnings.Add("Primeira sincronização deste perfil (sem histórico): arquivos diferentes nos dois lados viram CONFLITOS para você decidir, e nenhuma exclusão é propagada.");
        }

        return new SyncPlan(profile.Method, result.SourceRoot, result.TargetRoot, ops,
            result.TargetEntryCount, profile.MassDeleteThreshold, emptyTargetWarning, warnings, result.SourceEntryCount,
            result.StaleStatePaths);
    }

    /// <summary>Planeja um único item segundo o método. Função pura, sem efeitos colaterais.</summary>
    public SyncOperation PlanItem(ComparisonItem item, SyncProfile profile) =>
        profile.Method == SyncMethod.Synchronization
            ? DecideBidirectional(item)
            : Decide(profile.Method, item);

    internal static SyncOperation MakeOp(SyncOperationType type, ComparisonItem i, string reason,
        FileSide from = FileSide.Source, FileSide to = FileSide.Target, bool recordsState = false)
    {
        string PathOf(FileSide side) => side == FileSide.Source ? i.SourcePath : i.TargetPath;

        bool isFileCopyOrUpdate = type is SyncOperationType.Copy or SyncOperationType.Update;
        long size = isFileCopyOrUpdate ? (from == FileSide.Source ? i.SourceSize : i.TargetSize) ?? 0 : 0;
        string? sourceFile = isFileCopyOrUpdate || type == SyncOperationType.CreateDirectory ? PathOf(from) : null;

        return new SyncOperation(type, i, sourceFile, PathOf(to), size, reason,
            from, to, RecordsState: recordsState);
    }

    private static FileSide Other(FileSide side) => side == FileSide.Source ? FileSide.Target : FileSide.Source;

    /// <summary>
    /// Sincroniza com os dois lados como iguais e detecta a direção da mudança pelo histórico.
    /// </summary>
    private static SyncOperation DecideBidirectional(ComparisonItem i)
    {
        SyncOperation Skip(string reason, bool recordState = false) =>
            MakeOp(SyncOperationType.Skip, i, reason, recordsState: recordState);

        SyncOperation Conflict(string reason) => MakeOp(SyncOperationType.Conflict, i, reason);

        if (i.Status == ComparisonStatus.Error)
        {
            return Skip(i.Message ?? "Erro de leitura");
        }

        if (i.Status == ComparisonStatus.Ignored)
        {
            return Skip(i.Message ?? "Ignorado");
        }

        if (i.Status == ComparisonStatus.Conflict)
        {
            return Conflict(i.Message ?? "Conflito");
        }

        bool src = i.SourceExists;
        bool tgt = i.TargetExists;

        if (i.IsDirectory)
        {
            if (src && tgt)
            {
                return Skip("Pasta já existe nos dois lados", recordState: !i.HasSyncState);
            }

            if (src)
            {
                return i.HasSyncState
                    ? MakeOp(SyncOperationType.DeleteDirectory, i, "Pasta excluída no Target desde a última sincronização", from: FileSide.Target, to: FileSide.Source)
                    : MakeOp(SyncOperationType.CreateDirectory, i, "Pasta nova no Source", from: FileSide.Source, to: FileSide.Target);
            }

            return i.HasSyncState
                ? MakeOp(SyncOperationType.DeleteDirectory, i, "Pasta excluída no Source desde a última sincronização", from: FileSide.Source, to: FileSide.Target)
                : MakeOp(SyncOperationType.CreateDirectory, i, "Pasta nova no Target", from: FileSide.Target, to: FileSide.Source);
        }

        if (src && tgt)
        {
            if (i.Status == ComparisonStatus.Identical)
            {
                // Registra o estado quando ainda não há histórico ou quando algum lado mudou desde a última sincronização.
                return Skip("Já está igual", recordState: !i.HasSyncState || i.SourceChanged == true || i.TargetChanged == true);
            }

            if (!i.HasSyncState)
            {
                return Conflict("Existe nos dois lados com conteúdo diferente e não há histórico de sincronização");
            }

            bool sourceChanged = i.SourceChanged ?? true;
            bool targetChanged = i.TargetChanged ?? true;

            if (sourceChanged && !targetChanged)
            {
                return MakeOp(SyncOperationType.Update, i, "Alterado só no Source desde a última sincronização", from: FileSide.Source, to: FileSide.Target);
            }

            if (!sourceChanged && targetChanged)
            {
                return MakeOp(SyncOperationType.Update, i, "Alterado só no Target desde a última sincronização", from: FileSide.Target, to: FileSide.Source);
            }

            return sourceChanged
                ? Conflict("Alterado nos dois lados desde a última sincronização")
                : Conflict("Os lados diferem, mas nenhum mudou em relação ao histórico (histórico inconsistente)");
        }

        if (src)
        {
            if (!i.HasSyncState)
            {
                return MakeOp(SyncOperationType.Copy, i, "Novo no Source", from: FileSide.Source, to: FileSide.Target);
            }

            return i.SourceChanged == false
                ? MakeOp(SyncOperationType.Delete, i, "Excluído no Target desde a última sincronização; a exclusão é propagada ao Source",
                    from: FileSide.Target, to: FileSide.Source)
                : Conflict("Excluído no Target, mas modificado no Source");
        }

        if (!i.HasSyncState)
        {
            return MakeOp(SyncOperationType.Copy, i, "Novo no Target", from: FileSide.Target, to: FileSide.Source);
        }

        return i.TargetChanged == false
            ? MakeOp(SyncOperationType.Delete, i, "Excluído no Source desde a última sincronização; a exclusão é propagada ao Target",
                from: FileSide.Source, to: FileSide.Target)
            : Conflict("Excluído no Source, mas modificado no Target");
    }

    private static SyncOperation Decide(SyncMethod method, ComparisonItem i)
    {
        SyncOperation Op(SyncOperationType type, string reason = "") => MakeOp(type, i, reason);

        SyncOperation Skip(string reason) => MakeOp(SyncOperationType.Skip, i, reason);

        // Estados terminais: nunca geram copy/delete.
        if (i.Status == ComparisonStatus.Error)
        {
            return Skip(i.Message ?? "Erro de leitura");
        }

        if (i.Status == ComparisonStatus.Ignored)
        {
            return Skip(i.Message ?? "Ignorado");
        }

        if (i.Status == ComparisonStatus.Conflict)
        {
            return Op(SyncOperationType.Conflict, i.Message ?? "Conflito");
        }

        if (i.Status == ComparisonStatus.Identical)
        {
            return Skip("Já está igual");
        }

        // Tipos de cópia/exclusão conforme o item seja pasta ou arquivo.
        SyncOperationType copyType = i.IsDirectory ? SyncOperationType.CreateDirectory : SyncOperationType.Copy;
        SyncOperationType deleteType =
            i.IsDirectory ? SyncOperationType.DeleteDirectory : SyncOperationType.Delete;

        switch (method)
        {
            case SyncMethod.MirrorSourceToTarget:
                return i.Status switch
                {
                    ComparisonStatus.SourceOnly => Op(copyType),
                    ComparisonStatus.TargetOnly => Op(deleteType),
                    ComparisonStatus.TargetNewer => Op(SyncOperationType.Update, "Target é mais novo, mas o Mirror força o Target a ficar igual ao Source"),
                    ComparisonStatus.SourceNewer => Op(SyncOperationType.Update, "Source é mais novo"),
                    ComparisonStatus.DifferentSize => Op(SyncOperationType.Update, "Tamanho diferente"),
                    ComparisonStatus.DifferentContent => Op(SyncOperationType.Update, "Conteúdo diferente"),
                    _ => Skip("Sem ação")
                };

            case SyncMethod.ReplicationAugment:
                // Copia apenas o que falta no Target. Extras no Target nunca sofrem delete.
                return i.Status == ComparisonStatus.SourceOnly
                    ? Op(copyType)
                    : Skip(i.Status == ComparisonStatus.TargetOnly
                        ? "Extra no Target é mantido"
                        : "Já existe no Target (Augment não atualiza)");

            case SyncMethod.ReplicationRefresh:
                // Atualiza apenas o que já existe nos dois lados e o Source é mais novo.
                // Não copia itens novos do Source nem exclui extras do Target.
                return i.Status == ComparisonStatus.SourceNewer
                    ? Op(SyncOperationType.Update, "Source é mais novo")
                    : Skip("Refresh só atualiza arquivos existentes nos dois lados quando o Source é mais novo");

            case SyncMethod.ReplicationUpdate:
                return i.Status switch
                {
                    ComparisonStatus.SourceOnly => Op(copyType),
                    ComparisonStatus.SourceNewer => Op(SyncOperationType.Update, "Source é mais novo"),
                    ComparisonStatus.DifferentSize => Skip("Tamanho diferente sem lado mais novo (não é sobrescrito)"),
                    ComparisonStatus.DifferentContent => Skip("Conteúdo diferente sem lado mais novo (não é sobrescrito)"),
                    ComparisonStatus.TargetNewer => Skip("Target é mais novo (não é sobrescrito)"),
                    ComparisonStatus.TargetOnly => Skip("Extra no Target é mantido"),
                    _ => Skip("Sem ação")
                };

            default:
                throw new NotSupportedException($"Método não suportado: {method}");
        }
    }
}
