/*
 * Checks a sync profile before any run and collects messages in a PreflightResult instead of
 * throwing. Cheap checks come first: empty paths, path normalization, Source and Target
 * overlapping, Recycle Bin on network paths, and a safety folder inside either root. Any failure
 * there returns before the file system is touched. Only then are both roots probed through
 * IFileSystem, with write access on Target checked only when the caller asks for it.
 */
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;

namespace SyncManager.Application;

public sealed record PreflightResult(IReadOnlyList<string> Errors)
{
    /// <summary>
    /// Valid means no messages, so an empty list gives true.
    /// </summary>
    public bool IsValid => Errors.Count == 0;
}

/// <summary>Valida um perfil de sync antes de qualquer execução — incluindo Target inacessível.</summary>
public sealed class PreflightValidator
{
    private readonly IFileSystem _fs;

    public PreflightValidator(IFileSystem fs)
    {
        _fs = fs;
    }

    public async Task<PreflightResult> ValidateAsync(SyncProfile p, bool requireWrite, CancellationToken ct)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(p.SourcePath))
            errors.Add("Informe a pasta Source.");
        if (string.IsNullOrWhiteSpace(p.TargetPath))
            errors.Add("Informe a pasta Target.");
        // Returns early so normalization never sees a blank path; both blank-path messages can
        // come back together.
        if (errors.Count > 0)
            return new PreflightResult(errors);

        string source;
        string target;
        try
        {
            source = PathUtil.NormalizeRoot(p.SourcePath!);
            target = PathUtil.NormalizeRoot(p.TargetPath!);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // The error list is still empty here, so a bad path returns this single message.
            return new PreflightResult([$"Caminho inválido: {ex.Message}"]);
        }

        // Checked in both directions, so Target C:\Data\Backup under Source C:\Data is rejected,
        // and so is the reverse.
        if (PathUtil.IsSameOrInside(source, target) || PathUtil.IsSameOrInside(target, source))
            errors.Add("Source e Target não podem ser a mesma pasta nem uma estar dentro da outra.");

        // Target is checked for UNC whenever the Recycle Bin is chosen; Source is checked only for
        // the mirror method.
        if (p.DeleteStrategy == DeleteStrategy.RecycleBin &&
            (PathUtil.IsUnc(target) || (p.Method == SyncMethod.MirrorSourceToTarget && PathUtil.IsUnc(source))))
            errors.Add("A Lixeira não funciona em caminhos de rede (os arquivos seriam excluídos permanentemente). Use a pasta de segurança.");

        if (!string.IsNullOrWhiteSpace(p.SafetyFolderPath))
        {
            try
            {
                var safety = PathUtil.NormalizeRoot(p.SafetyFolderPath);
                if (PathUtil.IsSameOrInside(source, safety) || PathUtil.IsSameOrInside(target, safety))
                    errors.Add("A pasta de segurança personalizada não pode ficar dentro do Source nem do Target.");
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                errors.Add($"Pasta de segurança inválida: {ex.Message}");
            }
        }

        // Stops here so the roots are never probed for paths already found to be wrong.
        if (errors.Count > 0)
            return new PreflightResult(errors);

        // Nada é planejado para exclusão: a execução é bloqueada antes de qualquer mudança no Source.
        var srcStatus = await _fs.CheckRootAsync(source, requireWrite: false, ct);
        if (!srcStatus.Exists)
            errors.Add($"Source inacessível: {srcStatus.Error} ({source})");
        else if (!srcStatus.CanRead)
            errors.Add($"Sem permissão de leitura no Source: {srcStatus.Error}");

        // requireWrite applies to Target only; Source is always probed with requireWrite false.
        var tgtStatus = await _fs.CheckRootAsync(target, requireWrite, ct);
        // The else-if chain reports at most one problem per root, the first one that fails.
        if (!tgtStatus.Exists)
            errors.Add($"Target inacessível: {tgtStatus.Error} ({target}). Nenhuma exclusão será planejada com o Target offline.");
        else if (!tgtStatus.CanRead)
            errors.Add($"Sem permissão de leitura no Target: {tgtStatus.Error}");
        else if (requireWrite && !tgtStatus.CanWrite)
            errors.Add($"Sem permissão de escrita no Target: {tgtStatus.Error}");

        return new PreflightResult(errors);
    }
}
