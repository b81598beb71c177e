namespace SyncManager.Core.Models;

public sealed record ExecutionProgress(
    string CurrentFile,
    int CompletedOperations,
    int TotalOperations,
    long BytesProcessed,
    long TotalBytes,
    double BytesPerSecond,
    TimeSpan Elapsed)
{
    /// <summary>Blend of file count and byte weight, so both a long tail of small files and one huge file show motion.</summary>
    public double Fraction
    {
        get
        {
            // With no byte total or no operations the byte term is dropped; zero operations reads
            // as complete rather than dividing by zero.
            if (TotalBytes <= 0 || TotalOperations <= 0)
            {
                return TotalOperations <= 0 ? 1.0 : (double)CompletedOperations / TotalOperations;
            }

            // Example: 2 of 4 operations and 900 of 1000 bytes gives (0.5 + 0.9) / 2 = 0.7.
            return Math.Min(1.0, (((double)CompletedOperations / TotalOperations) + ((double)BytesProcessed / TotalBytes)) / 2.0);
        }
    }
}
