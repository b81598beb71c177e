/*
 * Finds and loads the LanguageMeta entry of a WPF ResourceDictionary and parses language files
 * from disk into ResourceDictionary objects, for use by the language model classes.
 */
using LordaNia.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace LordaNia.Helper
{
    internal class InternalLanguageHelper
    {
        internal static string GetMetaKey(ResourceDictionary dictionary)
        {
            // The first key equal to "LanguageMeta" or ending in it, ignoring case, wins, so an
            // assembly-prefixed key such as "X.LanguageMeta" also matches; null when none matches.
            return dictionary.Keys.Cast<string>().FirstOrDefault(p => p.Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase)
                                             || p.EndsWith("LanguageMeta", StringComparison.CurrentCultureIgnoreCase));
        }

        internal static LanguageMeta GetLanguageMetaObjectFromLanguageResource(ResourceDictionary dictionary)
        {
            if (dictionary == null)
                return null;

            string lmKey = GetMetaKey(dictionary);
            if (string.IsNullOrEmpty(lmKey))
                return null;

            // Null when the value under the meta key is not a LanguageMeta.
            return dictionary[lmKey] as LanguageMeta;
        }

        internal static ResourceDictionary LoadLanguageFilesAsResourceDictionary(string path)
        {
            // Null for an empty path or a file that does not exist, so callers can test the result
            // instead of catching.
            if(string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;            

            // Resource Dictionary laden 
            string content = File.ReadAllText(path);

            // Null when the XAML root is not a ResourceDictionary.
            return XamlReader.Parse(content) as ResourceDictionary;
        }
    }
}
