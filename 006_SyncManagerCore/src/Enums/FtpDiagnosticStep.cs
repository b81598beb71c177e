/*
 * Diagnostic checks from DNS through TLS and login to listing, numbered from one.
 */
namespace SyncManager.Core.Enums;

public enum FtpDiagnosticStep
{
    DnsResolution = 1,
    TcpConnection = 2,
    TlsHandshake = 3,
    CertificateValidation = 4,
    Authentication = 5,
    PassiveMode = 6,
    DirectoryListing = 7,
    ModTimeSupport = 8
}
