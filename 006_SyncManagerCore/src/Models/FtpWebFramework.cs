/*
 * Immutable web framework preset listing build commands and files to clean up, preserve, treat as
 * sensitive, or treat as cache.
 */
using System.Collections.Generic;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

public sealed record FtpWebFramework(
    string Id,
    WebFrameworkPreset Preset,
    string CustomTemplateName,
    string LocalInstallGuide,
    IReadOnlyList<string> BuildCommands,
    IReadOnlyList<string> DefaultCleanupPatterns,
    IReadOnlyList<string> PreservedFiles,
    IReadOnlyList<string> SensitiveFiles,
    IReadOnlyList<string> CachePaths);
