using System.Windows;
using LordaNia.Model;

namespace WellaNia.Model
{
    /// <summary>
    /// One loaded language file: its meta data and its dictionary.
    /// </summary>
    public class Language
    {
        public LanguageMeta LanguageMeta { get; }
        public ResourceDictionary LanguageDictionary { get; }

        public Language(LanguageMeta languageMeta, ResourceDictionary languageDictionary)
        {
            LanguageMeta = languageMeta;
            LanguageDictionary = languageDictionary;
        }
    }
}
