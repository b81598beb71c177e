namespace SyncManager.Core.Paths;

/// <summary>
/// Utilitário de caminhos.
/// Normaliza separadores e fornece guards de segurança usados pelo planejador/executor.
/// </summary>
public static class PathUtil
{
    private static readonly char Sep = Path.DirectorySeparatorChar;

    /// <summary>Normaliza um caminho-raiz canonicamente: caminho absoluto, separadores nativos, sem separador final. UNC preservado.</summary>
    public static string NormalizeRoot(string path)
    {
        string full = Path.GetFullPath(path.Trim().Trim('"'));
        return Path.TrimEndingDirectorySeparator(full);
    }

    /// <summary>Indica se o caminho é um compartilhamento UNC ou um caminho longo UNC.</summary>
    public static bool IsUnc(string path) =>
        (path.StartsWith("\\\\", StringComparison.Ordinal) && !path.StartsWith("\\\\?\\", StringComparison.Ordinal)) ||
        path.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase);

    /// <summary>True se <paramref name="child"/> é o próprio <paramref name="parent"/> ou está contido dentro dele.</summary>
    public static bool IsSameOrInside(string parent, string child)
    {
        var p = Path.TrimEndingDirectorySeparator(parent);
        var c = Path.TrimEndingDirectorySeparator(child);

        if (c.Equals(p, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var prefix = p.EndsWith(Sep) ? p : p + Sep;
        return c.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Combina <paramref name="parent"/> com um caminho gerado internamente (relativo ou nome).
    /// Com <paramref name="parent"/> vazio (a raiz), devolve só o nome.
    /// </summary>
    public static string Combine(string parent, string name) =>
        parent.Length == 0 ? name : parent + Sep + name;

    /// <summary>Profundidade (número de separadores) de um caminho relativo.</summary>
    public static int Depth(string relative)
    {
        int d = 0;
        foreach (var ch in relative)
        {
            if (ch == Sep)
            {
                d++;
            }
        }

        return d;
    }
}
