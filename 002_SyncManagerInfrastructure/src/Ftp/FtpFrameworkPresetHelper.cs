using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp
{
    /// <summary>
    /// Predefinições de framework web: descrição para a tela e padrões de exclusão que se somam
    /// aos padrões escritos pelo usuário na tarefa.
    /// </summary>
    public static class FtpFrameworkPresetHelper
    {
        /// <summary>Texto curto que explica o que a predefinição deixa de fora do envio.</summary>
        public static string GetPresetDescription(WebFrameworkPreset preset) => preset switch
        {
            WebFrameworkPreset.Laravel => "Laravel: ignora .env, vendor, node_modules, logs e caches de storage.",
            WebFrameworkPreset.WordPress => "WordPress: ignora wp-config.php, uploads, .htaccess e dumps .sql.",
            WebFrameworkPreset.ReactViteSpa => "SPA (React/Vite/Angular/Vue): ignora node_modules, .env, dist e .vscode.",
            WebFrameworkPreset.NodeJs => "Node.js: ignora node_modules, .env, dist e .vscode.",
            WebFrameworkPreset.AspNetCore => ".NET: ignora bin, obj, arquivos do Visual Studio e appsettings.Development.json.",
            WebFrameworkPreset.StaticHtml => "Site estático: ignora .git, .vscode e arquivos de design (.psd, .ai, .sketch).",
            _ => "Personalizado: só os padrões de exclusão informados na tarefa."
        };

        /// <summary>
        /// Padrões da predefinição. Personalizado (None) não acrescenta nada: o padrão amplo de
        /// <see cref="FtpExclusionPresets.GetPatterns"/> não vale como predefinição escolhida.
        /// </summary>
        public static IEnumerable<string> GetPresetExclusionPatterns(WebFrameworkPreset preset) =>
            preset == WebFrameworkPreset.Custom ? [] : FtpExclusionPresets.GetPatterns(preset);

        /// <summary>
        /// Padrões do usuário seguidos dos da predefinição, sem repetições (ignorando maiúsculas)
        /// e sem linhas vazias. <paramref name="localRoot"/> é a pasta local da tarefa; as regras
        /// são relativas a ela, então nada dela entra na lista.
        /// </summary>
        public static IReadOnlyList<string> ResolveAllExclusions(
            IEnumerable<string>? userPatterns, WebFrameworkPreset preset, string localRoot) =>
            (userPatterns ?? [])
                .Concat(GetPresetExclusionPatterns(preset))
                .Select(static p => p.Trim())
                .Where(static p => p.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
    }
}
