/*
 * Stores application settings as one JSON string under a fixed repository key. Loading and saving
 * both go through Normalized, which clamps values in place, so the ranges hold whichever way the
 * data arrives. Missing, blank or unparsable stored data falls back to the defaults.
 */
using System.Text.Json;
using SyncManager.Core.Abstractions;

namespace SyncManager.Application;

public sealed class AppSettings
{
    /// <summary>
    /// One pattern per line, joined with the platform newline.
    /// </summary>
    public static readonly string DefaultExcludes =
        string.Join(Environment.NewLine, ["*.tmp", "*.log", "Thumbs.db", "desktop.ini", ".git\\", "node_modules\\", "bin\\", "obj\\"]);

    public int MaxParallelLocal { get; set; } = 4;
    public int MaxParallelNetwork { get; set; } = 2;
    public int LogRetentionDays { get; set; } = 30;
    public NotifyMode NotifyMode { get; set; } = NotifyMode.OnProblems;
    public bool StartMinimized { get; set; }
    public string DefaultExcludePatterns { get; set; } = DefaultExcludes;
    public bool ConfirmBeforeExecute { get; set; } = true;

    public AppSettings Normalized()
    {
        // A stored 0 becomes 1 and a stored 100 becomes 32; retention may be 0 but not negative.
        MaxParallelLocal = Math.Clamp(MaxParallelLocal, 1, 32);
        MaxParallelNetwork = Math.Clamp(MaxParallelNetwork, 1, 32);
        LogRetentionDays = Math.Clamp(LogRetentionDays, 0, 3650);
        // A JSON null for this string would leave null here, so it becomes empty.
        DefaultExcludePatterns ??= "";
        return this;
    }
}

public sealed class SettingsService
{
    private const string Key = "AppSettings";
    private readonly ISettingsRepository _repo;

    public SettingsService(ISettingsRepository repo)
    {
        _repo = repo;
    }

    public async Task<AppSettings> LoadAsync(CancellationToken ct = default)
    {
        try
        {
            var raw = await _repo.GetAsync(Key, ct);
            // Deserialize returns null for the literal "null", and then normalized defaults are
            // used.
            if (!string.IsNullOrWhiteSpace(raw))
                return (JsonSerializer.Deserialize<AppSettings>(raw) ?? new AppSettings()).Normalized();
        }
        catch (JsonException)
        {
            // Sem configurações válidas salvas: usar padrões.
        }

        return new AppSettings();
    }

    /// <summary>
    /// Normalized changes the caller's object before it is serialized.
    /// </summary>
    public Task SaveAsync(AppSettings settings, CancellationToken ct = default) =>
        _repo.SetAsync(Key, JsonSerializer.Serialize(settings.Normalized()), ct);
}
