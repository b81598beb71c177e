using System;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

#if false // Repeats of FtpConnectionProfile.cs, FtpDiagnosticResult.cs and FtpExecutionHistoryEntry.cs, left out of the build.
/// <summary>
/// The profile holds a reference to the password, not the password itself. HasStoredPassword tells
/// whether a stored secret exists. Because this is a positional record, reordering its parameters
/// breaks every positional construction.
/// </summary>
public sealed record FtpConnectionProfile(
    Guid Id, string DisplayName, string HostName, int Port,
    FtpProtocol Protocol, string Username,
    string PasswordReference, string RemoteBasePath,
    FtpTransferMode TransferMode, int TimeoutSeconds,
    bool HasStoredPassword, DateTime? LastUsedUtc, string? Notes);

/// <summary>
/// One diagnostic step's outcome. The certificate fields are null for steps that did not see a
/// certificate.
/// </summary>
public sealed record FtpDiagnosticResult(
    FtpConnectionProfile Profile, FtpDiagnosticStep Step,
    FtpDiagnosticStepStatus Status,
    string? ServerCertificateSubject, string? ServerCertificateIssuer,
    DateTime? ServerCertificateValidUntil, string? ServerCertificateThumbprint,
    string? ErrorMessage);

/// <summary>
/// FinishedAtUtc stays null until the run ends. The counters are long so that large transfers do
/// not overflow.
/// </summary>
public sealed record FtpExecutionHistoryEntry(
    Guid Id, Guid TaskId, string? TaskName, DateTime StartedAtUtc,
    DateTime? CompletedAtUtc, FtpExecutionStatus Status,
    long FilesTransferred, long FilesSkipped, long FilesFailed,
    long BytesTransferred, string? ErrorMessage, string? LogFilePath);

#endif

/// <summary>
/// The Include flags control which details a notification carries.
/// </summary>
public sealed record FtpWebhookSettings(
    Guid Id, bool IsEnabled, FtpWebhookType Type, string DestinationUrl,
    bool IncludeFileNames, bool IncludeConnectionDetails, bool IncludeErrors);

#if false // Repeats of Abstractions/FtpRemoteItem.cs and Abstractions/FtpTransferEngine.cs, left out of the build.
/// <summary>
/// Size and time are reported as the server listed them. Permissions is null when the listing gives
/// none.
/// </summary>
public sealed record FtpRemoteItem(
    string Name,
    string RemotePath,
    bool IsDirectory,
    long Size,
    DateTime LastModifiedUtc,
    string? Permissions);

/// <summary>
/// The byte and file counters are independent. Percent complete can be BytesTransferred/TotalBytes,
/// but TotalBytes can be 0, so guard the division.
/// </summary>
public sealed record FtpTransferProgressInfo(
    string? CurrentFile,
    long BytesTransferred,
    long TotalBytes,
    int FilesTransferred,
    int TotalFiles,
    int FilesFailed);

/// <summary>
/// Direction is free text rather than an enum.
/// </summary>
public sealed record FtpProtocolLogEntry(
    DateTime Timestamp,
    string Direction,
    string Message);
#endif
