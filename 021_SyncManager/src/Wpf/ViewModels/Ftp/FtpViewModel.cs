using SyncManager.Core.Enums;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>Opção de protocolo exibida na lista.</summary>
public sealed record ProtocolOption(FtpProtocol Protocol, string Label);

/// <summary>Opção de modo de transferência.</summary>
public sealed record TransferModeOption(FtpTransferMode Mode, string Label);
