/*
 * Connection security choices; explicit FTPS is zero and so the default.
 */
namespace SyncManager.Core.Enums;

public enum FtpProtocol
{
    FtpsExplicit = 0,
    FtpsImplicit = 1,
    FtpPlain = 2
}
