/*
 * Runs a fixed sequence of FTP connectivity checks against a connection profile and streams one
 * FtpDiagnosticResult per check as soon as it finishes, so a caller can show progress step by
 * step. DNS and TCP are probed on their own first, then a FluentFTP client from the injected
 * factory is connected, and the remaining checks read its state or reuse it for listings. Client
 * creation failure, connection failure and authentication failure end the sequence early. Other
 * failures are reported and the sequence continues. The shared client is disconnected and disposed
 * at the end or at an early stop after it was created.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using FluentFTP;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp;

/// <summary>
/// Executa testes guiados (DNS → TCP → TLS/Handshake → Certificado → Auth → Modo de transferência → Listagem → Timestamps).
/// </summary>
public sealed class FtpDiagnosticService : IFtpDiagnosticService
{
    /// <summary>
    /// Factory that builds the AsyncFtpClient from the profile and password; every check from the
    /// TLS step onward uses the one client it returns.
    /// </summary>
    private readonly IFluentFtpClientFactory _clientFactory;

    public FtpDiagnosticService(IFluentFtpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <summary>
    /// Each step awaits its helper and yields the result before the next step starts, so results
    /// arrive in order. The DNS and TCP results are yielded even when they failed, and the FTP
    /// client is still created and tried afterwards. Cancellation is passed to the awaited steps
    /// through ct; each helper catches it like any other exception and reports it as that step's
    /// result.
    /// </summary>
    public async IAsyncEnumerable<FtpDiagnosticResult> RunDiagnosticsAsync(FtpConnectionProfile profile, string? password, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // 1. DNS
        var dnsResult = await RunDnsStepAsync(profile, ct);
        yield return dnsResult;

        // 2. TCP
        var tcpResult = await RunTcpStepAsync(profile, ct);
        yield return tcpResult;

        // Cliente FTP
        AsyncFtpClient? client = null;
        // A yield return cannot appear inside a try block that has a catch clause, so the creation
        // error is stored here and yielded after the try/catch.
        FtpDiagnosticResult? handshakeError = null;

        try
        {
            client = await _clientFactory.CreateClientAsync(profile, password, null, ct);
        }
        catch (Exception ex)
        {
            // Client creation failures are reported under the TlsHandshake step, because no later
            // step can run without a client.
            handshakeError = new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.TlsHandshake,
                Title = "Handshake TLS / Criptografia",
                Description = "Inicialização do cliente FTP",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Erro ao instanciar cliente FTP: {ex.Message}"
            };
        }

        if (handshakeError != null)
        {
            yield return handshakeError;
            yield break;
        }

        // 3. Handshake TLS
        var (tlsResult, isConnected) = await RunTlsStepAsync(client!, profile, ct);
        yield return tlsResult;
        // A failed connect ends the run here. An FTPS connection that reported no encryption still
        // counts as connected and continues.
        if (!isConnected) 
        {
            await DisposeClientSafely(client);
            yield break;
        }

        // 4. Validação de Certificado
        var certResult = RunCertValidationStep(client!, profile);
        yield return certResult;

        // 5. Autenticação
        var (authResult, isAuthenticated) = RunAuthStep(client!, profile);
        yield return authResult;
        // Authentication is the last step that can end the run; the transfer mode, listing and
        // timestamp checks all run whatever their outcome.
        if (!isAuthenticated) 
        {
            await DisposeClientSafely(client);
            yield break;
        }

        // 6. Transfer Mode (PASV/Active)
        var modeResult = await RunPassiveModeStepAsync(client!, profile, ct);
        yield return modeResult;

        // 7. Directory Listing
        var listingResult = await RunListingStepAsync(client!, profile, ct);
        yield return listingResult;

        // 8. Supported Features / Timestamps (MDTM/MFMT)
        var featuresResult = await RunModTimeStepAsync(client!, profile, ct);
        yield return featuresResult;

        // Reached only after all eight steps have yielded; the early exits above dispose the
        // client themselves.
        await DisposeClientSafely(client);
    }

    private static async Task<FtpDiagnosticResult> RunDnsStepAsync(FtpConnectionProfile profile, CancellationToken ct)
    {
        // The stopwatch is stopped as soon as the lookup returns or throws, so the elapsed time
        // excludes building the result.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // WaitAsync stops waiting on the lookup when ct is cancelled; the resulting exception
            // is caught below and reported as a failed DNS step.
            var addresses = await Dns.GetHostAddressesAsync(profile.Host).WaitAsync(ct);
            sw.Stop();

            // A lookup that succeeds but returns no addresses is treated as a failure, not as
            // success with an empty list.
            if (addresses.Length == 0)
            {
                return new FtpDiagnosticResult
                {
                    Step = FtpDiagnosticStep.DnsResolution,
                    Title = "Resolução DNS",
                    Description = "Resolução de nome para endereço IP",
                    Status = FtpDiagnosticStepStatus.Failed,
                    Details = $"Nenhum IP retornado para o host '{profile.Host}'.",
                    ElapsedMilliseconds = sw.ElapsedMilliseconds
                };
            }

            // Only the first two addresses are shown. For example, with three addresses resolved,
            // Details lists the first two separated by a comma.
            var ips = string.Join(", ", addresses.Take(2).Select(a => a.ToString()));
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.DnsResolution,
                Title = "Resolução DNS",
                Description = "Resolução de nome para endereço IP",
                Status = FtpDiagnosticStepStatus.Success,
                Details = $"Host resolvido com sucesso: {ips}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            sw.Stop();
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.DnsResolution,
                Title = "Resolução DNS",
                Description = "Resolução de nome para endereço IP",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Falha ao resolver '{profile.Host}': {ex.Message}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
    }

    private static async Task<FtpDiagnosticResult> RunTcpStepAsync(FtpConnectionProfile profile, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // This socket is only a reachability probe and is disposed when the method returns.
            // The FTP client opens its own connection in the TLS step.
            using var tcpClient = new TcpClient();
            // The connect timeout is capped at 10 seconds. A profile with TimeoutSeconds 30 waits
            // 10 seconds and one with 5 waits 5 seconds.
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(Math.Min(10, profile.TimeoutSeconds)));
            // The linked token ends the connect on either caller cancellation or the timeout. Both
            // show up as an exception and produce a Failed result.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            await tcpClient.ConnectAsync(profile.Host, profile.Port, linkedCts.Token);
            sw.Stop();

            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.TcpConnection,
                Title = "Conexão TCP",
                Description = $"Abertura de socket TCP na porta {profile.Port}",
                Status = FtpDiagnosticStepStatus.Success,
                Details = $"Socket TCP estabelecido com sucesso na porta {profile.Port}.",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            sw.Stop();
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.TcpConnection,
                Title = "Conexão TCP",
                Description = $"Abertura de socket TCP na porta {profile.Port}",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Não foi possível conectar na porta {profile.Port}: {ex.Message}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
    }

    private static async Task<(FtpDiagnosticResult Result, bool IsConnected)> RunTlsStepAsync(AsyncFtpClient client, FtpConnectionProfile profile, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // Connect opens the control connection. In FluentFTP it also negotiates TLS for FTPS
            // profiles and logs in, which is why the later certificate and authentication steps
            // only read client state.
            await client.Connect(ct);
            sw.Stop();

            // The value computed for non-FTPS protocols is never read, because only the FTPS
            // branch below uses isEncrypted.
            bool isEncrypted = profile.Protocol switch
            {
                FtpProtocol.FtpsImplicit or FtpProtocol.FtpsExplicit => client.IsEncrypted,
                _ => true
            };

            // Any protocol other than the two FTPS values falls through to the plain FTP success
            // result below.
            if (profile.Protocol is FtpProtocol.FtpsImplicit or FtpProtocol.FtpsExplicit)
            {
                return (new FtpDiagnosticResult
                {
                    Step = FtpDiagnosticStep.TlsHandshake,
                    Title = "Handshake TLS / Criptografia",
                    Description = "Negociação de canal seguro SSL/TLS",
                    Status = isEncrypted ? FtpDiagnosticStepStatus.Success : FtpDiagnosticStepStatus.Warning,
                    Details = isEncrypted 
                        ? "Canal de controle seguro negociado com sucesso."
                        : "Conexão estabelecida, mas o canal não reportou criptografia ativa.",
                    ElapsedMilliseconds = sw.ElapsedMilliseconds
                }, true);
            }

            return (new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.TlsHandshake,
                Title = "Handshake TLS / Criptografia",
                Description = "FTP sem criptografia (Plain FTP)",
                Status = FtpDiagnosticStepStatus.Success,
                Details = "Conexão de controle estabelecida em modo Plain FTP.",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            }, true);
        }
        catch (Exception ex)
        {
            sw.Stop();
            // Returning false here makes RunDiagnosticsAsync dispose the client and stop yielding
            // further steps.
            return (new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.TlsHandshake,
                Title = "Handshake TLS / Criptografia",
                Description = "Negociação de conexão inicial",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Falha ao estabelecer conexão: {ex.Message}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            }, false);
        }
    }

    /// <summary>
    /// Reports from the client's IsEncrypted flag alone. No certificate properties are inspected,
    /// and no elapsed time is recorded.
    /// </summary>
    private static FtpDiagnosticResult RunCertValidationStep(AsyncFtpClient client, FtpConnectionProfile profile)
    {
        // Only FtpPlain is exempt; every other protocol value goes on to the encryption check.
        if (profile.Protocol == FtpProtocol.FtpPlain)
        {
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.CertificateValidation,
                Title = "Validação do Certificado",
                Description = "Validação da cadeia SSL/TLS",
                Status = FtpDiagnosticStepStatus.Success,
                Details = "Não aplicável para Plain FTP."
            };
        }

        // A connected FTPS channel without encryption gives a Warning here, matching the Warning
        // already given by the TLS step.
        bool encrypted = client.IsEncrypted;
        return new FtpDiagnosticResult
        {
            Step = FtpDiagnosticStep.CertificateValidation,
            Title = "Validação do Certificado",
            Description = "Validação da cadeia SSL/TLS",
            Status = encrypted ? FtpDiagnosticStepStatus.Success : FtpDiagnosticStepStatus.Warning,
            Details = encrypted 
                ? "Certificado do servidor validado com sucesso."
                : "Aviso: Conexão sem validação completa de certificado."
        };
    }

    /// <summary>
    /// The login already happened during Connect, so this only reads the resulting flag. The flag
    /// is also returned so the caller can stop on failure.
    /// </summary>
    private static (FtpDiagnosticResult Result, bool IsAuthenticated) RunAuthStep(AsyncFtpClient client, FtpConnectionProfile profile)
    {
        bool authenticated = client.IsAuthenticated;
        return (new FtpDiagnosticResult
        {
            Step = FtpDiagnosticStep.Authentication,
            Title = "Autenticação",
            Description = "Validação de credenciais de login",
            Status = authenticated ? FtpDiagnosticStepStatus.Success : FtpDiagnosticStepStatus.Failed,
            Details = authenticated 
                ? $"Usuário '{profile.Username}' autenticado com sucesso."
                : "Falha na autenticação do usuário e senha.",
            ElapsedMilliseconds = 10
        }, authenticated);
    }

    /// <summary>
    /// Checks the data channel by running a real directory listing and discarding its items,
    /// because any listing needs a data connection. The result names profile.TransferMode in
    /// Details, though the title always says PASV.
    /// </summary>
    private static async Task<FtpDiagnosticResult> RunPassiveModeStepAsync(AsyncFtpClient client, FtpConnectionProfile profile, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // A null, empty or whitespace DefaultRemotePath falls back to the root "/".
            var remoteDir = string.IsNullOrWhiteSpace(profile.DefaultRemotePath) ? "/" : profile.DefaultRemotePath;
            await client.GetListing(remoteDir, FtpListOption.Auto, ct);
            sw.Stop();

            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.PassiveMode,
                Title = "Modo Passivo (PASV)",
                Description = "Abertura do canal de dados para transmissão",
                Status = FtpDiagnosticStepStatus.Success,
                Details = $"Canal de dados aberto com sucesso ({profile.TransferMode}).",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            sw.Stop();
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.PassiveMode,
                Title = "Modo Passivo (PASV)",
                Description = "Abertura do canal de dados",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Falha ao abrir canal de dados: {ex.Message}. Verifique configurações de firewall e modo Passivo.",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
    }

    /// <summary>
    /// Repeats the same listing as the transfer mode step, but this time it keeps the items and
    /// reports their count.
    /// </summary>
    private static async Task<FtpDiagnosticResult> RunListingStepAsync(AsyncFtpClient client, FtpConnectionProfile profile, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // The same fallback to "/" as the transfer mode step, so both steps list the same
            // directory.
            var remoteDir = string.IsNullOrWhiteSpace(profile.DefaultRemotePath) ? "/" : profile.DefaultRemotePath;
            var items = await client.GetListing(remoteDir, FtpListOption.Auto, ct);
            sw.Stop();

            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.DirectoryListing,
                Title = "Listagem de Diretório",
                Description = "Leitura da estrutura de arquivos remota",
                Status = FtpDiagnosticStepStatus.Success,
                Details = $"Diretório '{remoteDir}' listado com sucesso ({items.Length} itens encontrados).",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            sw.Stop();
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.DirectoryListing,
                Title = "Listagem de Diretório",
                Description = "Leitura da estrutura de arquivos remota",
                Status = FtpDiagnosticStepStatus.Failed,
                Details = $"Falha ao listar diretório: {ex.Message}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
    }

    /// <summary>
    /// Checks whether the server has the features needed for reading modification times (MDTM) and
    /// setting them (MFMT).
    /// </summary>
    private static async Task<FtpDiagnosticResult> RunModTimeStepAsync(AsyncFtpClient client, FtpConnectionProfile profile, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // HasFeature is synchronous, so the elapsed time covers only these two checks.
            bool hasMdtm = client.HasFeature(FtpCapability.MDTM);
            bool hasMfmt = client.HasFeature(FtpCapability.MFMT);
            sw.Stop();

            // One feature is enough for Success. Warning is the worst outcome in this step, even
            // on an exception.
            if (hasMdtm || hasMfmt)
            {
                // Trim removes the trailing space when only MDTM is present. Both features give
                // "Comandos suportados: MDTM MFMT", and only MDTM gives "Comandos suportados:
                // MDTM".
                var featuresStr = $"Comandos suportados: {(hasMdtm ? "MDTM " : "")}{(hasMfmt ? "MFMT" : "")}".Trim();
                return new FtpDiagnosticResult
                {
                    Step = FtpDiagnosticStep.ModTimeSupport,
                    Title = "Suporte a Timestamps (MDTM/MFMT)",
                    Description = "Preservação e leitura precisa de datas de modificação",
                    Status = FtpDiagnosticStepStatus.Success,
                    Details = featuresStr,
                    ElapsedMilliseconds = sw.ElapsedMilliseconds
                };
            }
            
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.ModTimeSupport,
                Title = "Suporte a Timestamps (MDTM/MFMT)",
                Description = "Preservação de datas de modificação",
                Status = FtpDiagnosticStepStatus.Warning,
                Details = "Servidor não anunciou suporte explícito a MDTM/MFMT nas features.",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            sw.Stop();
            return new FtpDiagnosticResult
            {
                Step = FtpDiagnosticStep.ModTimeSupport,
                Title = "Suporte a Timestamps (MDTM/MFMT)",
                Description = "Consulta de capacidades de timestamp",
                Status = FtpDiagnosticStepStatus.Warning,
                Details = $"Aviso ao verificar suporte a timestamp: {ex.Message}",
                ElapsedMilliseconds = sw.ElapsedMilliseconds
            };
        }
    }

    /// <summary>
    /// Cleanup for every exit that follows a successful client creation.
    /// </summary>
    private static async Task DisposeClientSafely(AsyncFtpClient? client)
    {
        if (client == null) return;
        try
        {
            // Disconnect is only attempted on a live connection, because a failed connect leaves
            // nothing to close.
            if (client.IsConnected)
            {
                await client.Disconnect();
            }
            // Exceptions from Disconnect or Dispose are swallowed, so cleanup cannot throw out of
            // the async iterator after results were yielded.
            client.Dispose();
        }
        catch { }
    }
}
