namespace SyncManager.Core.Models;

/// <summary>A raiz de uma das pontas não pôde ser lida.</summary>
public sealed class ScanFailedException : IOException
{
    /// <summary>
    /// The root is put into the message so the error shows which side failed.
    /// </summary>
    public ScanFailedException(string root, string message, Exception? inner = null)
        : base($"Não foi possível ler '{root}': {message}", inner)
    {
    }
}
