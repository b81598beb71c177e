using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>
/// Operações de arquivo.
/// </summary>
public interface IFileSystem
{
    /// <summary>
    /// requireWrite asks for the root to be checked for writing as well as reading.
    /// </summary>
    Task<RootStatus> CheckRootAsync(string path, bool requireWrite, CancellationToken ct);

    IEnumerable<FileSystemItem> EnumerateDirectory(string path);

    FileSystemItem? GetItem(string path);

    void CreateDirectory(string path);

    /// <summary>Copia arquivo com <paramref name="progress"/> (bytes).</summary>
    Task CopyFileAsync(string source, string destination, IProgress<long>? progress, CancellationToken ct);

    void MoveFile(string source, string destination, bool overwrite);

    void DeleteFile(string path);

    void DeleteEmptyDirectory(string path);

    /// <summary>Manda o item para a lixeira do SO.</summary>
    void SendToRecycleBin(string path);

    /// <summary>
    /// Results are compared as strings with each other and with stored base hashes, so the format
    /// must stay stable.
    /// </summary>
    Task<string> ComputeHashAsync(string path, CancellationToken ct);

    void SetModifiedUtc(string path, DateTime utc);

    void SetAttributes(string path, FileAttributes attributes);
}
