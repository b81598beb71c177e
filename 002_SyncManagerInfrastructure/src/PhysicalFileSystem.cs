using Microsoft.VisualBasic.FileIO;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;
using System.Buffers;
#if !NETFRAMEWORK
using System.IO.Enumeration;
#endif
using System.Security.Cryptography;

namespace SyncManager.Infrastructure;

/// <summary>
/// Implementação de <see cref="IFileSystem"/> sobre o sistema de arquivos local/rede do Windows.
/// Cópia em buffer de 1 MiB, hash SHA-256, Lixeira via VB.FileIO e preservação de atributos.
/// </summary>
public sealed class PhysicalFileSystem : IFileSystem
{
    private const int BufferSize = 1024 * 1024; // 1 MiB
    // Caminhos de rede podem travar indefinidamente (share fora do ar). Checagem com timeout para não
    // deixar a UI parada no validar/agendar.
    private static readonly TimeSpan RootCheckTimeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// The timeout only stops waiting: the Task.Run worker keeps blocking on the share in the
    /// background until the OS call returns.
    /// </summary>
    public async Task<RootStatus> CheckRootAsync(string path, bool requireWrite, CancellationToken ct)
    {
        try
        {
            return await Task.Run(() => CheckRoot(path, requireWrite), ct).WaitAsync(RootCheckTimeout, ct);
        }
        catch (TimeoutException)
        {
            return new RootStatus(false, false, false, "Tempo esgotado ao acessar o caminho (rede indisponível?).");
        }
    }

    private static RootStatus CheckRoot(string path, bool requireWrite)
    {
        try
        {
            if (!Directory.Exists(path))
                return new RootStatus(false, false, false, "A pasta não existe ou não está acessível.");
        }
        catch (Exception ex)
        {
            return new RootStatus(false, false, false, ex.Message);
        }
        try
        {
            using var entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator();
            // Reading one entry forces the real access check; Directory.Exists alone can be true
            // on a folder the user cannot list.
            entries.MoveNext();
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return new RootStatus(true, false, false, "Sem permissão de leitura: " + ex.Message);
        }
        if (!requireWrite)
            return new RootStatus(true, true, false, null);
        // The random suffix avoids clashing with a leftover probe or a second checker on the same
        // folder.
        string probe = Path.Combine(path, ".syncmanager-write-test-" + Guid.NewGuid().ToString("N")[..8]);
        try
        {
            // CreateNew fails if the name exists, and DeleteOnClose removes the probe when the
            // stream closes, so no file is left after the test.
            using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1,
                FileOptions.DeleteOnClose))
            { }
            return new RootStatus(true, true, true, null);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return new RootStatus(true, true, false, "Sem permissão de escrita: " + ex.Message);
        }
    }

    public IEnumerable<FileSystemItem> EnumerateDirectory(string path)
    {
#if NETFRAMEWORK
        // O .NET Framework não tem System.IO.Enumeration: DirectoryInfo também lista ocultos e de
        // sistema, é preguiçoso e lança na iteração quando a pasta é inacessível.
        return new DirectoryInfo(path).EnumerateFileSystemInfos().Select(static e =>
        {
            var isDirectory = e.Attributes.HasFlag(FileAttributes.Directory);
            return new FileSystemItem(e.Name, e.FullName, isDirectory,
                isDirectory ? 0 : ((FileInfo)e).Length, e.LastWriteTimeUtc,
                e.Attributes, e.Attributes.HasFlag(FileAttributes.ReparsePoint));
        });
#else
        var options = new EnumerationOptions
        {
            AttributesToSkip = FileAttributes.None, // vê arquivos ocultos e de sistema também
            IgnoreInaccessible = false,             // inacessível => exceção, vira aviso na comparação
            RecurseSubdirectories = false,
            ReturnSpecialDirectories = false
        };
        // Entries are produced lazily; the path is only opened, and errors only thrown, when the
        // caller starts iterating.
        return new FileSystemEnumerable<FileSystemItem>(path,
            static (ref FileSystemEntry e) => new FileSystemItem(
                e.FileName.ToString(), e.ToFullPath(), e.IsDirectory,
                e.IsDirectory ? 0 : e.Length, e.LastWriteTimeUtc.UtcDateTime,
                e.Attributes, e.Attributes.HasFlag(FileAttributes.ReparsePoint)),
            options);
#endif
    }

    public FileSystemItem? GetItem(string path)
    {
        // A path is tried as a file first, then as a directory; null means neither exists.
        var file = new FileInfo(path);
        if (file.Exists)
            return new FileSystemItem(file.Name, file.FullName, false, file.Length,
                file.LastWriteTimeUtc, file.Attributes,
                file.Attributes.HasFlag(FileAttributes.ReparsePoint));
        var dir = new DirectoryInfo(path);
        if (dir.Exists)
            return new FileSystemItem(dir.Name, dir.FullName, true, 0, dir.LastWriteTimeUtc,
                dir.Attributes, dir.Attributes.HasFlag(FileAttributes.ReparsePoint));
        return null;
    }

    public void CreateDirectory(string path) => Directory.CreateDirectory(path);

    // Cópia manual (em vez de File.Copy) para reportar progresso byte a byte e cancelar com granularidade de 1 MiB.
    public async Task CopyFileAsync(string source, string destination, IProgress<long>? progress, CancellationToken ct)
    {
        // Source sharing allows other processes to keep writing or deleting it during the copy, so
        // the copy may capture a file mid-change.
        using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete,
            bufferSize: 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);
        // CreateNew makes the copy fail rather than overwrite an existing destination; callers
        // must remove or rename the target first.
        using var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None,
            bufferSize: 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);
        // Buffer alugado do pool: a cópia em lote reusa o mesmo bloco de 1 MiB em vez de alocar um
        // novo por arquivo.
        byte[] buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        try
        {
            int read;
            // Rent can return a larger array, so reads are capped at BufferSize to keep the 1 MiB
            // granularity.
            while ((read = await input.ReadAsync(buffer.AsMemory(0, BufferSize), ct)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct);
                // Progress reports the bytes of this chunk, not a running total; the receiver
                // accumulates.
                progress?.Report(read);
            }
            await output.FlushAsync(ct);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    public void MoveFile(string source, string destination, bool overwrite)
    {
        // Destino somente leitura impediria a sobrescrita: remove o atributo primeiro.
        if (overwrite && File.Exists(destination))
        {
            FileAttributes attrs = File.GetAttributes(destination);
            if (attrs.HasFlag(FileAttributes.ReadOnly))
                File.SetAttributes(destination, attrs & ~FileAttributes.ReadOnly);
        }
        File.Move(source, destination, overwrite);
    }

    public void DeleteFile(string path)
    {
        // Arquivo somente leitura impede exclusão: remove o atributo primeiro.
        FileAttributes attrs = File.GetAttributes(path);
        if (attrs.HasFlag(FileAttributes.ReadOnly))
            File.SetAttributes(path, attrs & ~FileAttributes.ReadOnly);
        File.Delete(path);
    }

    public void DeleteEmptyDirectory(string path) => Directory.Delete(path, recursive: false);

    public void SendToRecycleBin(string path)
    {
        // UNC paths are refused up front because a recycle request there would delete permanently.
        if (PathUtil.IsUnc(path))
            throw new NotSupportedException("A Lixeira não está disponível em caminhos de rede; o arquivo seria excluído permanentemente.");
        FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
    }

    public async Task<string> ComputeHashAsync(string path, CancellationToken ct)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize: 4096,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        // Output is uppercase hex, 64 characters for the 32-byte SHA-256 digest; comparisons with
        // other hashes must match that case.
        byte[] hash = await SHA256.HashDataAsync(stream, ct);
        return Convert.ToHexString(hash);
    }

    public void SetModifiedUtc(string path, DateTime utc) => File.SetLastWriteTimeUtc(path, utc);

    public void SetAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);
}
