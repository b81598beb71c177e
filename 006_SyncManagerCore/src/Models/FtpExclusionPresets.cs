/*
 * Keeps fixed exclusion glob lists for common web frameworks and copies the list for a chosen
 * preset into a sync task's ExclusionPatterns. GetPatterns returns a new list on each call, so
 * callers can change it without touching the shared read-only arrays. ApplyPreset builds on
 * GetPatterns, while IsSensitiveWebFile runs its own hard-coded name and prefix checks without
 * using the preset lists.
 */
using System.IO;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Biblioteca estática de templates de exclusão e segurança seletiva para frameworks web comuns.
/// </summary>
public static class FtpExclusionPresets
{
    public static readonly IReadOnlyList<string> Laravel =
    [
        ".env", ".env*", "storage/logs/*", "storage/framework/cache/*",
        "storage/framework/sessions/*", "storage/framework/views/*", "vendor/*",
        "node_modules/*", ".git/*", "phpunit.xml"
    ];

    public static readonly IReadOnlyList<string> WordPress =
    [
        "wp-config.php", "wp-content/uploads/*", ".htaccess", ".git/*", "*.sql"
    ];

    public static readonly IReadOnlyList<string> NodeSpaReact =
    [
        "node_modules/*", ".git/*", ".env*", "dist/*", ".vscode/*"
    ];

    public static readonly IReadOnlyList<string> DotNetGeneric =
    [
        "bin/*", "obj/*", "*.user", "*.suo", "appsettings.Development.json", ".git/*"
    ];

    public static readonly IReadOnlyList<string> StaticHtml =
    [
        ".git/*", ".vscode/*", "*.psd", "*.ai", "*.sketch"
    ];

    public static List<string> GetPatterns(WebFrameworkPreset preset)
    {
        // ReactViteSpa and NodeJs share one list, and any other value, None included, gets the
        // generic fallback list.
        return preset switch
        {
            WebFrameworkPreset.Laravel => Laravel.ToList(),
            WebFrameworkPreset.WordPress => WordPress.ToList(),
            WebFrameworkPreset.ReactViteSpa or WebFrameworkPreset.NodeJs => NodeSpaReact.ToList(),
            WebFrameworkPreset.AspNetCore => DotNetGeneric.ToList(),
            WebFrameworkPreset.StaticHtml => StaticHtml.ToList(),
            _ => new List<string> { ".env*", ".git/*", "node_modules/*", "vendor/*", "*.log", ".vs/*", "bin/*", "obj/*" }
        };
    }

    public static void ApplyPreset(FtpSyncTask task, WebFrameworkPreset preset, bool replace = false)
    {
        // The preset is recorded even when merging adds no new pattern.
        task.FrameworkPreset = preset;
        var patterns = GetPatterns(preset);

        // With replace set, the existing patterns are dropped. Otherwise, patterns that are
        // missing are appended in preset order, and duplicates that were already present stay.
        if (replace)
        {
            task.ExclusionPatterns = patterns.ToList();
        }
        else
        {
            foreach (var p in patterns)
            {
                // The match ignores case, so an existing ".ENV" blocks adding ".env".
                if (!task.ExclusionPatterns.Contains(p, StringComparer.OrdinalIgnoreCase))
                {
                    task.ExclusionPatterns.Add(p);
                }
            }
        }
    }

    public static bool IsSensitiveWebFile(string relativePath)
    {
        // Null, empty or blank paths are never flagged.
        if (string.IsNullOrWhiteSpace(relativePath)) return false;

        // Backslashes become forward slashes and leading slashes are removed, so "\.git\config"
        // becomes ".git/config" and matches the prefix test below.
        var normalized = relativePath.Replace('\\', '/').TrimStart('/');
        var fileName = Path.GetFileName(normalized);

        // These checks look only at the file name, whatever its folder: "config/.env.local" is
        // flagged through the ".env" prefix.
        if (fileName.Equals("wp-config.php", StringComparison.OrdinalIgnoreCase) ||
            fileName.StartsWith(".env", StringComparison.OrdinalIgnoreCase) ||
            fileName.EndsWith(".key", StringComparison.OrdinalIgnoreCase) ||
            fileName.EndsWith(".pem", StringComparison.OrdinalIgnoreCase) ||
            fileName.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) ||
            fileName.Equals("id_rsa", StringComparison.OrdinalIgnoreCase) ||
            fileName.Equals("appsettings.Production.json", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // The prefixes only match at the root: "app/.git/x" is not flagged here.
        if (normalized.StartsWith(".git/", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("storage/logs/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
}
