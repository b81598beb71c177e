using System;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Creates structured FTP/FTPS diagnostic results so every client reports
/// its steps in the same shape.
/// </summary>
public static class FtpDiagnosticBuilder
{
    /// <summary>
    /// The arguments map by position: subName becomes ServerCertificateSubject, subIssuer becomes
    /// Issuer, subValid becomes ValidUntil and errorMsg becomes ErrorMessage. Every optional field
    /// defaults to null.
    /// </summary>
    public static FtpDiagnosticResult OnStep(FtpConnectionProfile profile, FtpDiagnosticStep step, FtpDiagnosticStepStatus status, string? subName = null, string? subIssuer = null, DateTime? subValid = null, string? thumbprint = null, string? errorMsg = null)
        => new FtpDiagnosticResult(profile, step, status, subName, subIssuer, subValid, thumbprint, errorMsg);
}
