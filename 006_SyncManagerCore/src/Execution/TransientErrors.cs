namespace SyncManager.Core.Execution;

/// <summary>
/// Classifica exceções como erro <b>transitório</b> (vale tentar de novo).
///
/// <para>Entram aqui cenários típicos de nuvem/NAS:</para>
/// <list type="bullet">
/// <item><description>arquivo segurado por outro processo (antivírus, indexador) — ERROR_SHARING_VIOLATION;</description></item>
/// <item><description>rede instável (rede indisponível, caminho de rede, nome de rede não encontrado).</description></item>
/// </list>
/// Tudo o mais (acesso negado, disco cheio, corrupção) é falha definitiva.
/// A lista de códigos HRESULT (Win32) não depende de plataforma e roda em qualquer SO.
/// </summary>
public static class TransientErrors
{
    /// <summary>
    /// Win32 error codes treated as transient. They are matched against the low 16 bits of an
    /// exception's HResult.
    /// </summary>
    private static readonly HashSet<int> Codes =
    [
        32,   // ERROR_SHARING_VIOLATION      — em uso por outro processo
        33,   // ERROR_LOCK_VIOLATION
        53,   // ERROR_BAD_NETPATH            — caminho de rede indisponível
        54,   // ERROR_NETWORK_BUSY
        55,   // ERROR_DEV_NOT_EXIST          — dispositivo/rede sumiu
        59,   // ERROR_UNEXP_NET_ERR
        64,   // ERROR_NETNAME_DELETED
        67,   // ERROR_BAD_NET_NAME
        71,   // ERROR_REQ_NOT_ACCEP          — limite de conexões do computador remoto
        121,  // ERROR_SEM_TIMEOUT
        1231, // ERROR_NETWORK_UNREACHABLE
        1232, // ERROR_HOST_UNREACHABLE
        1236  // ERROR_CONNECTION_ABORTED
    ];

    /// <summary>
    /// True se a exceção caracteriza instabilidade momentânea (nuvem/rede/trava).
    /// Usa a faixa de código Win32 do HRESULT — portável para Windows e Linux/macOS.
    /// </summary>
    public static bool IsTransient(Exception ex)
    {
        // Only IOException and its subclasses can be transient. Any other type,
        // UnauthorizedAccessException included, counts as a definitive failure.
        if (ex is not System.IO.IOException io)
        {
            return false;
        }

        // Ausência definitiva do caminho não é instabilidade — repetir seria desperdício.
        if (io is System.IO.FileNotFoundException
            || io is System.IO.DirectoryNotFoundException
            || io is System.IO.PathTooLongException
            || io is SourceChangedException)
        {
            return false;
        }

        // Keeps only the low 16 bits of the HResult, so a wrapped Win32 code such as 0x80070020
        // becomes 32, the sharing violation.
        return Codes.Contains(io.HResult & 0xFFFF);
    }
}
