using SyncManager.Core.Models;
namespace SyncManager.Core.Execution;

/// <summary>
/// Cópia atômica: grava em um arquivo temporário no mesmo diretório do Target e promove via rename
/// somente após validação (tamanho/hash/atributos/data). Se o Source mudar no meio do caminho,
/// aborta antes de substituir o Target. Falha no meio nunca deixa o Target corrompido.
/// </summary>
public sealed record SafeCopyOptions(
    bool PreserveTimestamps,
    bool PreserveAttributes,
    bool VerifyHash,
    Func<CancellationToken, Task>? BeforeReplace = null);

/// <summary>Adaptador mínimo de IProgress para Action.</summary>
internal sealed class InlineProgress<T> : IProgress<T>
{
    private readonly Action<T> _action;

    public InlineProgress(Action<T> action) => _action = action;

    public void Report(T value) => _action(value);
}

public sealed class SafeFileCopier
{
    private readonly Abstractions.IFileSystem _fs;

    public SafeFileCopier(Abstractions.IFileSystem fs)
    {
        _fs = fs;
    }

    /// <summary>Retorna o número de bytes copiados. Pode lançar SourceChangedException.</summary>
    public async Task<long> CopyAsync(string sourcePath, string targetPath, FileSystemItem expectedSource,
        SafeCopyOptions options, IProgress<long>? progress, CancellationToken ct)
    {
        // snapshot inicial do Source para detectar alteração entre hash/validação e replace
        var before = _fs.GetItem(sourcePath)
            ?? throw new FileNotFoundException("Source desapareceu antes da cópia.", sourcePath);

        // The snapshot must match the item the plan was built from; any difference in size or
        // modified time counts as a change, even if the content is equal.
        if (before.Size != expectedSource.Size || before.ModifiedUtc != expectedSource.ModifiedUtc)
            throw new SourceChangedException("Source foi alterado antes do início da cópia.");

        var targetDir = Path.GetDirectoryName(targetPath)!;
        _fs.CreateDirectory(targetDir);

        // nome temporário único e reconhecível como temporário do sync
        var tempName = "." + Path.GetFileName(targetPath) + "." + Guid.NewGuid().ToString("N")[..8] + ".synctmp";
        // The temporary sits in the Target's directory, so the final move is a rename on the same
        // volume. An example name is ".report.txt.1a2b3c4d.synctmp".
        var tempPath = Path.Combine(targetDir, tempName);

        try
        {
            await _fs.CopyFileAsync(sourcePath, tempPath, progress, ct);

            // re-verifica o Source: se mudou durante a cópia, aborta (temporário potencialmente inconsistente)
            var after = _fs.GetItem(sourcePath)
                ?? throw new SourceChangedException("Source desapareceu durante a cópia.");
            // This compares against the pre-copy snapshot, not against expectedSource.
            if (after.Size != before.Size || after.ModifiedUtc != before.ModifiedUtc)
                throw new SourceChangedException("Source foi alterado durante a cópia.");

            var tempItem = _fs.GetItem(tempPath);
            // A missing temporary is reported as 0 bytes obtained.
            if (tempItem is null || tempItem.Size != before.Size)
                throw new IOException($"Cópia incompleta: esperado {before.Size} bytes, obtido {tempItem?.Size ?? 0}.");

            // verificação de hash: calcula Source e cópia em paralelo
            if (options.VerifyHash)
            {
                // Both hashes share the token, so cancelling stops both. The comparison runs only
                // after both finish.
                var srcTask = _fs.ComputeHashAsync(sourcePath, ct);
                var tmpTask = _fs.ComputeHashAsync(tempPath, ct);
                var hashes = await Task.WhenAll(srcTask, tmpTask);
                if (hashes[0] != hashes[1])
                    throw new IOException("O hash SHA-256 da cópia não confere com o Source.");
            }

            // preserva timestamps após toda a escrita do temporário
            if (options.PreserveTimestamps)
                _fs.SetModifiedUtc(tempPath, before.ModifiedUtc);

            // Only these four flags are carried over; every other source attribute is dropped.
            const FileAttributes WhitelistedAttributes =
                FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive;

            _fs.SetAttributes(tempPath, options.PreserveAttributes
                ? before.Attributes & WhitelistedAttributes
                : FileAttributes.Normal);

            // hook antes de substituir o Target
            ct.ThrowIfCancellationRequested();
            // The hook runs only after every check has passed. If it throws or is cancelled, the
            // Target stays untouched and the temporary is removed.
            if (options.BeforeReplace is not null)
                await options.BeforeReplace(ct);

            // promoção do temporário no mesmo diretório; substitui o Target antigo
            _fs.MoveFile(tempPath, targetPath, overwrite: true);
            // Returns the snapshot size, not a count from progress reports.
            return before.Size;
        }
        finally
        {
            // limpeza do temporário em qualquer caminho de falha (ou cancelamento)
            try
            {
                // After a successful move the temp path no longer exists, so this only deletes on
                // failure or cancellation. Errors are swallowed so they never hide the exception
                // that caused the failure.
                if (_fs.GetItem(tempPath) is not null) _fs.DeleteFile(tempPath);
            }
            catch
            {
                /* limpeza best-effort */
            }
        }
    }
}
