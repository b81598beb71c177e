using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Perfil de conexão FTP/FTPS com parâmetros de rede e diretórios base.
/// As senhas nunca são armazenadas neste modelo base (seguem via referência a CredentialVaultService).
/// </summary>
public class FtpConnectionProfile
{
    /// <summary>
    /// Identificador único .
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Alias amigável do servidor .
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Hostname ou endereço IP de destino .
    /// </summary>
    public string Host { get; set; } = string.Empty;

    /// <summary>
    /// Porta de conexão (21 para FTP e FTPS explícito, 990 para FTPS implícito).
    /// </summary>
    public int Port { get; set; } = 21;

    /// <summary>
    /// Protocolo subjacente .
    /// </summary>
    public FtpProtocol Protocol { get; set; }

    /// <summary>
    /// Nome de usuário de autenticação .
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// Identificador secreto relacionado ao CredentialVaultService.
    /// </summary>
    public string CredentialIdentifier { get; set; } = string.Empty;

    /// <summary>
    /// Modo de transferência ativo/passivo .
    /// </summary>
    public FtpTransferMode TransferMode { get; set; }

    /// <summary>
    /// Exigir TLS moderno (SSLv3/TLS 1.0–1.1 banidos e ignorados) .
    /// </summary>
    public bool RequireTls12OrHigher { get; set; } = true;

    /// <summary>
    /// Ativar validação rígida de certificado TLS SHA-256 .
    /// </summary>
    public bool CertificatePinning { get; set; }

    /// <summary>
    /// Impressão digital SHA-256 esperada (thumbprint) .
    /// </summary>
    public string? ExpectedCertificateThumbprint { get; set; }

    /// <summary>
    /// Pasta raiz local padrão .
    /// </summary>
    public string DefaultLocalPath { get; set; } = string.Empty;

    /// <summary>
    /// Pasta raiz remota padrão .
    /// </summary>
    public string DefaultRemotePath { get; set; } = "/";

    /// <summary>
    /// Parallelism limite entre sockets de dados .
    /// </summary>
    public int MaxParallelConnections { get; set; } = 4;

    /// <summary>
    /// Tempo máximo de timeout socket .
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Preservar UTC mtime via FTP MDTM/SITE na gravação .
    /// </summary>
    public bool PreserveModTime { get; set; } = true;

    /// <summary>
    /// Enviar ativação de KeepAlive no SSH.NET e comandos NOOP.
    /// </summary>
    public bool SendKeepAlive { get; set; } = true;

    /// <summary>
    /// URL do Webhook padrão associado à conexão .
    /// </summary>
    public string? DefaultWebhookUrl { get; set; }

    /// <summary>
    /// Esquema JSON do Webhook padrão .
    /// </summary>
    public FtpWebhookType DefaultWebhookType { get; set; }

    /// <summary>
    /// Data e hora UTC de criação .
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Última vez que este perfil de conexão foi utilizado em alguma tarefa .
    /// </summary>
    public DateTime? LastUsedAt { get; set; }

    /// <summary>
    /// Returns a new profile with the same Id, so the copy still refers to the same saved
    /// connection rather than a new one; callers wanting a distinct profile must assign a fresh Id
    /// themselves.
    /// </summary>
    public FtpConnectionProfile Clone()
    {
        // Every property here is a value type, an immutable string or a nullable struct, so this
        // member-by-member copy shares no mutable state with the source. A property added to the
        // class must also be added here or the clone silently resets it to its default.
        return new FtpConnectionProfile
        {
            Id = Id,
            Name = Name,
            Host = Host,
            Port = Port,
            Protocol = Protocol,
            Username = Username,
            CredentialIdentifier = CredentialIdentifier,
            TransferMode = TransferMode,
            RequireTls12OrHigher = RequireTls12OrHigher,
            CertificatePinning = CertificatePinning,
            ExpectedCertificateThumbprint = ExpectedCertificateThumbprint,
            DefaultLocalPath = DefaultLocalPath,
            DefaultRemotePath = DefaultRemotePath,
            MaxParallelConnections = MaxParallelConnections,
            TimeoutSeconds = TimeoutSeconds,
            PreserveModTime = PreserveModTime,
            SendKeepAlive = SendKeepAlive,
            DefaultWebhookUrl = DefaultWebhookUrl,
            DefaultWebhookType = DefaultWebhookType,
            CreatedAt = CreatedAt,
            LastUsedAt = LastUsedAt,
        };
    }
}
