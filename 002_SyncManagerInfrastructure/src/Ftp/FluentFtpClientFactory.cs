/*
 * Builds a configured but unconnected FluentFTP AsyncFtpClient from a connection profile. The
 * password comes from the caller or, failing that, from the credential store under the profile's
 * identifier. Encryption mode, data connection type, timeouts, keep-alive, TLS versions, a
 * certificate check and optional log forwarding are then set on the client. The caller receives
 * the client before any connection is made and must call Connect itself, and later Disconnect and
 * Dispose.
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using Microsoft.Extensions.Logging;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp
{
    /// <summary>
    /// Fábrica de clientes FluentFTP assíncronos (<see cref="AsyncFtpClient"/>).
    /// Compatível com FTP e FTPS (Explicit/Implicit SSL/TLS).
    /// Integra validação de certificados (com pinning opcional) e proteção de senha DPAPI.
    /// </summary>
    public sealed class FluentFtpClientFactory : IFluentFtpClientFactory
    {
        /// <summary>
        /// Read only when no explicit password is given and the profile names a non-blank
        /// credential identifier.
        /// </summary>
        private readonly IFtpCredentialStore _credentialStore;
        private readonly ILogger<FluentFtpClientFactory>? _logger;

        /// <summary>
        /// Inicializa uma nova instância de <see cref="FluentFtpClientFactory"/>.
        /// </summary>
        public FluentFtpClientFactory(IFtpCredentialStore credentialStore, ILogger<FluentFtpClientFactory>? logger = null)
        {
            _credentialStore = credentialStore;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<AsyncFtpClient> CreateClientAsync(
            FtpConnectionProfile profile,
            string? explicitPassword = null,
            Action<FtpLogEntry>? logCallback = null,
            CancellationToken ct = default)
        {
            // 1. Determinar senha (explícita ou criptografada local DPAPI)
            string? passwordToUse = explicitPassword;
            // Only null falls through to the store; an explicit empty string is used as given.
            // Example: explicitPassword null and identifier "prod" yield the stored password for
            // "prod", or null if none exists.
            if (passwordToUse == null && !string.IsNullOrWhiteSpace(profile.CredentialIdentifier))
            {
                passwordToUse = await _credentialStore.GetPasswordAsync(profile.CredentialIdentifier, ct);
            }

            // A missing or unreadable stored credential becomes an empty password rather than
            // null, so the client is still built and the login outcome is left to the server.
            if (passwordToUse == null)
            {
                passwordToUse = string.Empty;
            }

            // 2. Instanciar cliente assíncrono FluentFTP
            var client = new AsyncFtpClient(
                host: profile.Host,
                user: profile.Username,
                pass: passwordToUse,
                port: profile.Port);

            // 3. Configurar protocolo de segurança e modo de transferência
            switch (profile.Protocol)
            {
                // Protocol values not listed in this switch leave FluentFTP's default encryption
                // mode untouched.
                case FtpProtocol.FtpsExplicit:
                    client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                    break;
                case FtpProtocol.FtpsImplicit:
                    client.Config.EncryptionMode = FtpEncryptionMode.Implicit;
                    break;
                case FtpProtocol.FtpPlain:
                    client.Config.EncryptionMode = FtpEncryptionMode.None;
                    break;
            }

            // 4. Configurar modo de conexão de dados
            client.Config.DataConnectionType = profile.TransferMode == FtpTransferMode.Active 
                ? FtpDataConnectionType.AutoActive 
                : FtpDataConnectionType.PASVEX;

            // 5. Configurar timeouts de rede
            int timeoutMs = Math.Max(5, profile.TimeoutSeconds) * 1000;
            // Timeouts below 5 seconds are raised to 5. TimeoutSeconds 0 gives 5000 ms and 30
            // gives 30000 ms, and the same value applies to connect and read on both the control
            // and data connections.
            client.Config.ConnectTimeout = timeoutMs;
            client.Config.ReadTimeout = timeoutMs;
            client.Config.DataConnectionConnectTimeout = timeoutMs;
            client.Config.DataConnectionReadTimeout = timeoutMs;
            // KeepAlive: NOOP na conexão de controle quando ociosa.
            client.Config.Noop = profile.SendKeepAlive;

            // 6. Configurar SSL/TLS (TLS 1.2 / TLS 1.3) e Validação de Certificados
            if (profile.RequireTls12OrHigher)
            {
                // Without this flag, SslProtocols keeps the library default.
                client.Config.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
            }

            // The handler closes over the profile and decides acceptance each time the server
            // presents a certificate.
            client.ValidateCertificate += (control, e) =>
            {
                // Pinning applies only when the expected thumbprint is non-blank; otherwise the
                // standard policy check in the else branch runs.
                if (profile.CertificatePinning && !string.IsNullOrWhiteSpace(profile.ExpectedCertificateThumbprint))
                {
                    var hashStr = e.Certificate?.GetCertHashString();
                    // The expected value is stripped of spaces and colons and compared
                    // case-insensitively with the certificate's hex hash, so "AB:CD" matches
                    // "abcd". A matching pinned certificate is accepted even when it has policy
                    // errors, such as a self-signed one.
                    if (hashStr == null || !string.Equals(hashStr, profile.ExpectedCertificateThumbprint.Replace(" ", "").Replace(":", ""), StringComparison.OrdinalIgnoreCase))
                    {
                        _logger?.LogWarning("Certificado rejeitado por Certificate Pinning. Esperado: {Expected}, Recebido: {Received}",
                            profile.ExpectedCertificateThumbprint, hashStr);
                        e.Accept = false;
                    }
                    else
                    {
                        e.Accept = true;
                    }
                }
                else
                {
                    // Any policy error, such as a name mismatch or an untrusted chain, rejects the
                    // certificate and so the TLS handshake.
                    if (e.PolicyErrors == SslPolicyErrors.None)
                    {
                        e.Accept = true;
                    }
                    else
                    {
                        _logger?.LogWarning("Certificado TLS rejeitado por erros de política: {Errors}", e.PolicyErrors);
                        e.Accept = false;
                    }
                }
            };

            // 7. Delegar log para UI / View Logs
            if (logCallback != null)
            {
                // Host, user name and password are kept out of the log lines, and console output
                // is switched off, so messages reach only the callback.
                client.Config.LogToConsole = false;
                client.Config.LogHost = false;
                client.Config.LogUserName = false;
                client.Config.LogPassword = false;

                // Each library log message is wrapped with its level and passed synchronously to
                // the callback.
                client.LegacyLogger = (level, message) =>
                {
                    logCallback(new FtpLogEntry(level, message));
                };
            }

            return client;
        }
    }
}
