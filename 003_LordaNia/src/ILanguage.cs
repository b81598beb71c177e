using LordaNia.Model;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace LordaNia.Interface
{
    public interface ILanguage
    {
        /// <summary>
        /// Both events use the LanguageChanged delegate, so one handler method can serve language
        /// switches and the end of initialization.
        /// </summary>
        event LanguageChanged LanguageChanged;
        event LanguageChanged InitializationFinished;

        /// <summary>
        /// Liste mit allen verfügbaren Sprachen
        /// </summary>
        List<LanguageMeta> Languages { get; }

        /// <summary>
        /// Die aktuell verwendeten Sprachdaten
        /// </summary>
        LanguageMeta SelectedLanguage { get; }

        bool IsGermanSelected { get; }

        void Init(string language, string mainProjectName = null);

        /// <summary>
        /// Eine neu erstellte Sprachdatei nachladen.
        /// ACHTUNG: Es können nur standardisierte Sprachdateien eingebunden werden.
        /// FÜR ENTWICKLUNGSZWECKE.
        /// </summary>
        /// <param name="assembly">Assembly Object.</param>
        /// <param name="languageFileDirectory">Pfad zu den Sprachdateien. Die Pfad-Eingabe ist NICHT case-sensitive! Wenn null (Default) wird der Standard Ressourcen Pfad (Resources > Language > {AssemblyName} ) genommen</param>
        void AddDynamicAssembly(Assembly assembly, string languageFileDirectory = null);

        /// <summary>
        /// The selected language is handed back as a task result, so callers must await it before
        /// reading the outcome.
        /// </summary>
        Task<LanguageMeta> SetLanguage(LanguageMeta lang);
        Task<LanguageMeta> SetLanguage(string lang);

        /// <summary>
        /// Gets a translation without binding in Code-Behind
        /// </summary>
        string GetTranslation(string assemblyName, string key);
    }
}
