using Microsoft.Extensions.Logging;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using System.Text;

namespace SyncManager.Infrastructure;

/// <summary>Grava o log estruturado em arquivos diários (<c>syncmanager-AAAAMMDD.log</c>).</summary>
public sealed class FileLogService : ILogService, IDisposable
{
    /// <summary>
    /// One lock guards the writer, its date and the file switch, so concurrent Write calls never
    /// interleave lines or open two writers.
    /// </summary>
    private readonly object _gate = new();
    private readonly ILogger<FileLogService>? _diagnostics;
    private StreamWriter? _writer;
    private string? _writerDate;

    public FileLogService(ILogger<FileLogService>? diagnostics = null, string? directory = null)
    {
        _diagnostics = diagnostics;
        LogDirectory = directory ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyncManager", "Logs");
    }

    /// <summary>Diretório onde ficam os arquivos de log.</summary>
    public string LogDirectory { get; }

    public event Action<LogEntry>? EntryWritten;

    /// <summary>Linha formatada como vai para o arquivo (relógio local, severidade alinhada).</summary>
    public static string Format(LogEntry e)
    {
        var sb = new StringBuilder();
        sb.Append(e.Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"));
        // PadRight(7) aligns the shorter severity names into a fixed-width column.
        sb.Append(" | ").Append(e.Severity.ToString().ToUpperInvariant().PadRight(7));
        sb.Append(" | ").Append(e.Event);
        if (!string.IsNullOrEmpty(e.Detail))
            sb.Append(" | ").Append(e.Detail.ReplaceLineEndings(" "));
        return sb.ToString();
    }

    public void Write(LogEntry entry)
    {
        try
        {
            lock (_gate)
            {
                // The file date comes from the entry's local time, not the clock, so an entry
                // stamped before midnight still lands in that day's file.
                string date = entry.Time.ToLocalTime().ToString("yyyyMMdd");
                // A change of local date closes the current file and opens the next day's; an
                // out-of-order entry from the previous day reopens that file in append mode.
                if (_writer is null || _writerDate != date)
                {
                    _writer?.Dispose();
                    Directory.CreateDirectory(LogDirectory);
                    // Abertura em modo compartilhado para outra instância conseguir gravar no mesmo arquivo.
                    _writer = new StreamWriter(
                        new FileStream(Path.Combine(LogDirectory, "syncmanager-" + date + ".log"),
                            FileMode.Append, FileAccess.Write, FileShare.ReadWrite),
                        new UTF8Encoding(false)) { AutoFlush = true };
                    _writerDate = date;
                }
                // AutoFlush puts each line on disk at once, so another reader sharing the file
                // sees it without waiting for Dispose.
                _writer.WriteLine(Format(entry));
            }
        }
        catch (Exception ex)
        {
            // Logging nunca derruba a operação chamadora.
            _diagnostics?.LogWarning(ex, "Falha ao gravar o log em arquivo");
        }
        // Subscribers are notified outside the lock and even when the file write failed, so the UI
        // feed keeps working without a log file.
        EntryWritten?.Invoke(entry);
    }

    /// <summary>Remove arquivos de log mais antigos que <paramref name="days"/> dias (retenção).</summary>
    public int PurgeOlderThan(int days)
    {
        if (days <= 0 || !Directory.Exists(LogDirectory)) return 0;
        // Age is measured against each file's last write time, not the date in its name; with days
        // = 30, a file last touched 31 days ago is deleted.
        DateTime cutoff = DateTime.UtcNow.AddDays(-days);
        int removed = 0;
        foreach (string file in Directory.EnumerateFiles(LogDirectory, "syncmanager-*.log"))
        {
            try
            {
                if (File.GetLastWriteTimeUtc(file) >= cutoff) continue;
                File.Delete(file);
                removed++;
            }
            // Arquivo em uso ou protegido — é só manutenção; tenta no próximo ciclo.
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return removed;
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _writer?.Dispose();
            _writer = null;
        }
    }
}
