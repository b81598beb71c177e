using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Core.Planning;

/// <summary>Resultado de uma edição manual: o plano só com as operações escolhidas e o que não se aplicou.</summary>
public sealed record PlanEditResult(SyncPlan Plan, IReadOnlyList<string> NotApplicable, int Overwrites, int OverwritesNewer);

/// <summary>
/// Edições do plano feitas pelo usuário na tela de comparação. Nunca toca no disco: devolve um plano novo,
/// que só é executado pelo mesmo caminho de uma execução normal.
/// </summary>
public static class PlanEditor
{
    /// <summary>Troca as operações dos caminhos dados por uma única "ignorar" com o motivo (conta como Ignorar).</summary>
    public static SyncPlan RemoveFromPlan(SyncPlan plan, IEnumerable<string> paths, string reason)
    {
        var set = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
        var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var ops = new List<SyncOperation>(plan.Operations.Count);
        foreach (var op in plan.Operations)
        {
            if (!set.Contains(op.RelativePath)) ops.Add(op);
            else if (done.Add(op.RelativePath)) ops.Add(SyncPlanner.MakeOp(SyncOperationType.Skip, op.Item, reason));
        }
        return plan.WithOperations(ops);
    }

    /// <summary>
    /// Resolve os conflitos dos caminhos dados. Conflitos arquivo × pasta só podem ser ignorados:
    /// com outra escolha continuam como conflito (não executável).
    /// </summary>
    public static SyncPlan ResolveConflicts(SyncPlan plan, IEnumerable<string> paths, ConflictResolution resolution, DateTime now)
    {
        if (resolution == ConflictResolution.None) return plan;
        var set = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
        var ops = new List<SyncOperation>(plan.Operations.Count);
        foreach (var op in plan.Operations)
        {
            if (op.Type != SyncOperationType.Conflict || !set.Contains(op.RelativePath))
                ops.Add(op);
            else if (resolution == ConflictResolution.Skip)
                ops.Add(SyncPlanner.MakeOp(SyncOperationType.Skip, op.Item, "Conflito ignorado por você"));
            else if (IsTypeConflict(op.Item))
                ops.Add(op);
            else if (resolution == ConflictResolution.KeepSource)
                ops.AddRange(Win(op.Item, FileSide.Source, "Conflito resolvido: manter o Source"));
            else if (resolution == ConflictResolution.KeepTarget)
                ops.AddRange(Win(op.Item, FileSide.Target, "Conflito resolvido: manter o Target"));
            else
                ops.AddRange(KeepBoth(op.Item, now));
        }
        return plan.WithOperations(ops);
    }

    /// <summary>Copia os itens do lado <paramref name="from"/> para o outro (cria, ou sobrescreve o que difere).</summary>
    public static PlanEditResult CopyItems(SyncPlan plan, IEnumerable<ComparisonItem> items, FileSide from)
    {
        var to = Other(from);
        var ops = new List<SyncOperation>();
        var notApplicable = new List<string>();
        int overwrites = 0, newer = 0;
        foreach (var i in items)
        {
            string? why =
                i.Status == ComparisonStatus.Error ? "erro de leitura" :
                !Exists(i, from) ? "não existe no " + from :
                IsTypeConflict(i) ? "é pasta de um lado e arquivo do outro" :
                i.Status == ComparisonStatus.Identical ? "já está igual" :
                i.IsDirectory && Exists(i, to) ? "a pasta já existe no " + to :
                null;
            if (why is not null)
            {
                notApplicable.Add(i.RelativePath + " — " + why);
                continue;
            }

            if (!Exists(i, to))
            {
                ops.Add(SyncPlanner.MakeOp(i.IsDirectory ? SyncOperationType.CreateDirectory : SyncOperationType.Copy, i,
                    "Cópia manual " + from + " → " + to, from, to));
                continue;
            }

            ops.Add(SyncPlanner.MakeOp(SyncOperationType.Update, i, "Cópia manual " + from + " → " + to + " (sobrescreve)", from, to));
            overwrites++;
            if (Modified(i, to) > Modified(i, from)) newer++;
        }
        return new PlanEditResult(plan.WithOperations(ops), notApplicable, overwrites, newer);
    }

    /// <summary>Exclui os itens do(s) lado(s) escolhido(s), pela estratégia de exclusão do perfil.</summary>
    public static PlanEditResult DeleteItems(SyncPlan plan, IEnumerable<ComparisonItem> items, bool fromSource, bool fromTarget)
    {
        var ops = new List<SyncOperation>();
        var notApplicable = new List<string>();
        foreach (var i in items)
        {
            var before = ops.Count;
            if (fromSource && i.SourceExists) ops.Add(Delete(i, FileSide.Source, "Exclusão manual no Source"));
            if (fromTarget && i.TargetExists) ops.Add(Delete(i, FileSide.Target, "Exclusão manual no Target"));
            if (ops.Count == before) notApplicable.Add(i.RelativePath + " — não existe no(s) lado(s) escolhido(s)");
        }
        return new PlanEditResult(plan.WithOperations(ops), notApplicable, 0, 0);
    }

    /// <summary>O lado vencedor fica como está e o outro passa a ser igual a ele.</summary>
    private static IEnumerable<SyncOperation> Win(ComparisonItem i, FileSide winner, string reason)
    {
        var loser = Other(winner);
        if (Exists(i, winner))
        {
            var type = i.IsDirectory ? SyncOperationType.CreateDirectory
                : Exists(i, loser) ? SyncOperationType.Update : SyncOperationType.Copy;
            if (!(i.IsDirectory && Exists(i, loser)))
                yield return SyncPlanner.MakeOp(type, i, reason, winner, loser);
        }
        else if (Exists(i, loser))
        {
            yield return Delete(i, loser, reason);
        }
    }

    /// <summary>
    /// Manter ambos: a versão do Target é copiada com nome novo para os dois lados (estágio 0) e depois
    /// a do Source substitui a do Target (estágio 1). Um lado ausente é só copiado para o outro.
    /// </summary>
    private static IEnumerable<SyncOperation> KeepBoth(ComparisonItem i, DateTime now)
    {
        if (!i.SourceExists || !i.TargetExists || i.IsDirectory)
        {
            foreach (var op in Win(i, i.SourceExists ? FileSide.Source : FileSide.Target, "Conflito resolvido: manter ambos"))
                yield return op;
            yield break;
        }

        var ext = Path.GetExtension(i.RelativePath);
        var renamed = i.RelativePath.Substring(0, i.RelativePath.Length - ext.Length) + $" (Target {now:yyyy-MM-dd HHmmss})" + ext;
        var source = i.SourcePath.Substring(0, i.SourcePath.Length - i.RelativePath.Length) + renamed;
        var target = i.TargetPath.Substring(0, i.TargetPath.Length - i.RelativePath.Length) + renamed;
        const string reason = "Conflito resolvido: manter ambos (a versão do Target fica como ";
        yield return new SyncOperation(SyncOperationType.Copy, i, i.TargetPath, source, i.TargetSize ?? 0, reason + renamed + ")", FileSide.Target, FileSide.Source);
        yield return new SyncOperation(SyncOperationType.Copy, i, i.TargetPath, target, i.TargetSize ?? 0, reason + renamed + ")", FileSide.Target, FileSide.Target);
        yield return SyncPlanner.MakeOp(SyncOperationType.Update, i, "Conflito resolvido: manter ambos (o Source substitui o Target)") with { Stage = 1 };
    }

    private static SyncOperation Delete(ComparisonItem i, FileSide side, string reason) =>
        SyncPlanner.MakeOp(i.IsDirectory ? SyncOperationType.DeleteDirectory : SyncOperationType.Delete, i, reason, Other(side), side);

    /// <summary>Arquivo de um lado e pasta do outro: a comparação dá tamanho só ao lado que é arquivo.</summary>
    private static bool IsTypeConflict(ComparisonItem i) =>
        i.SourceExists && i.TargetExists && (i.IsDirectory ? i.TargetSize is not null : i.TargetSize is null);

    private static bool Exists(ComparisonItem i, FileSide side) => side == FileSide.Source ? i.SourceExists : i.TargetExists;

    private static DateTime? Modified(ComparisonItem i, FileSide side) => side == FileSide.Source ? i.SourceModified : i.TargetModified;

    private static FileSide Other(FileSide side) => side == FileSide.Source ? FileSide.Target : FileSide.Source;
}
