/*
 * Holds one assembly's translations as a WPF ResourceDictionary and swaps them for another
 * language at run time. The constructor takes the assembly name from the dictionary's LanguageMeta
 * entry and keeps a copy of all other entries as fallback values. SetLanguage picks the closest
 * match in AvailableLanguages and loads that language's XAML file. It builds a new dictionary with
 * the same keys and puts it both into Application.Current's merged dictionaries and into
 * ResourceDictionary. Because ResourceDictionary always points at the instance that is merged,
 * each later switch finds and replaces the right slot.
 */
using LordaNia.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace LordaNia.Model
{
    internal class AssemblyLanguage
    {
        public string Name { get; private set; }
        /// <summary>
        /// Read from the meta entry of the current dictionary, so it changes after each successful
        /// SetLanguage.
        /// </summary>
        public LanguageMeta SelectedLanguage {
            get
            {
                if (ResourceDictionary == null)
                    return null;

                return InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(ResourceDictionary);
            }
        }
        /// <summary>
        /// Keys and string values of the constructor's dictionary without the meta entry; they are
        /// never updated, so they stay the fallback text for every language.
        /// </summary>
        private Dictionary<string, string> DefaultEntries { get; set; }
        internal ResourceDictionary ResourceDictionary { get; private set; }
        /// <summary>
        /// Starts empty; while it is empty, SetLanguage does nothing.
        /// </summary>
        internal List<LanguageMeta> AvailableLanguages { get; private set; } = new List<LanguageMeta>();

        public AssemblyLanguage(ResourceDictionary resourceDictionary)
        {
            if (resourceDictionary == null)
                throw new ArgumentNullException(nameof(resourceDictionary));

            ResourceDictionary = resourceDictionary;

            LanguageMeta meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(ResourceDictionary);

            // Every dictionary must carry a meta entry with AssemblyName, because that name
            // becomes Name.
            if(string.IsNullOrEmpty(meta.AssemblyName))
                throw new NullReferenceException("LanguageMeta has no AssemblyName in ResourceDictionary " + ResourceDictionary.Source.AbsoluteUri );

            Name = meta.AssemblyName;

            DefaultEntries = GetDefaultEntries(ResourceDictionary);
        }

        public string GetTranslation(string key)
        {
            // Returns an empty string for a blank key, an unknown key, or a dictionary whose only
            // entry can be the meta entry (Count 1 or less).
            if(!(!string.IsNullOrWhiteSpace(key) && ResourceDictionary != null && ResourceDictionary.Count > 1 && ResourceDictionary.Contains(key)))
                return string.Empty;

            // Null, not empty, when the stored value is not a string.
            return ResourceDictionary[key] as string;
        }

        private static Dictionary<string, string> GetDefaultEntries(ResourceDictionary dictionary)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            if (dictionary.Keys.Count > 1)
            {
                foreach (DictionaryEntry item in dictionary)
                {
                    // LanguageMeta aus der Liste entfernen 
                    if (item.Key.ToString().EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase)
                        || item.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // The casts throw if any key or value other than the meta entry is not a
                    // string.
                    retVal.Add((string)item.Key, (string)item.Value);
                }
            }
            return retVal;
        }

        public void SetLanguage(string lang)
        {
            if (string.IsNullOrEmpty(lang))
                return;

            if (ResourceDictionary == null)
                return;

            // If no language in the list fits, the current translations stay as they are.
            LanguageMeta selectedMeta = SelectBestLanguage(AvailableLanguages, lang);
            if (selectedMeta == null)
                return;
            
            ResourceDictionary selectedLanguageFileDictionary = GetSelectedDictionary(selectedMeta);
            ResourceDictionary newRd = BuildTranslatedDictionary(ResourceDictionary, selectedMeta, DefaultEntries, selectedLanguageFileDictionary);
            if (newRd == null)
                return;

            // The shared lock keeps the search for the slot and its replacement together, so no
            // other update can move the merged dictionaries in between.
            lock (Language.ApplicationCurrentMergeDictionariesLock)
            {
                if (Application.Current != null)
                {
                    int idx = Application.Current.Resources.MergedDictionaries.IndexOf(ResourceDictionary);
                    // Replacing the slot in place keeps the merge order; a dictionary that is not
                    // merged is only swapped in ResourceDictionary below.
                    if (idx > -1)
                        Application.Current.Resources.MergedDictionaries[idx] = newRd;
                }

                // Must happen even without Application.Current, so the next switch reads keys from
                // this dictionary and IndexOf can find it.
                ResourceDictionary = newRd;
            }
        }

        /// <summary>
        /// Trial order for lang "en-GB" with a list of "de" and "en-US": exact "en-GB" fails, the
        /// base "en" fails, a name starting with "en-GB-" fails, "en" fails, and the last step
        /// returns "en-US". Comparisons are ordinal, and list names come from CultureInfo.Name, so
        /// the input must use the same casing, such as "en-GB".
        /// </summary>
        private static LanguageMeta SelectBestLanguage(List<LanguageMeta> list, string lang)
        {
            if (list == null || !(list.Count > 0))
                return null;

            if(string.IsNullOrEmpty(lang))
                return null; 

            // Case sensitive: Sprache muss exakt gleich sein ("en" == "en")
            LanguageMeta meta = list.Find(p => p.LanguageName == lang);
            if(meta != null)
                return meta;

            // Case sensitive:  "en" == "en-GB"
            string[] langParts = lang.Split('-');
            if(langParts.Length > 1)
            {
                meta = list.Find(p => p.LanguageName == langParts[0]);
                if (meta != null)
                    return meta;
            }

            // Case sensitive: "en" == "en-US"
            meta = list.Find(p => p.LanguageName.StartsWith(lang + "-"));
            if (meta != null)
                return meta;

            // Case sensitive: "en-GB" "en" == "en"
            // > FallBack as english
            meta = list.Find(p => p.LanguageName == "en");
            if (meta != null)
                return meta;

            // Case sensitive: "en-GB" -> "en" = "en-GB"
            // > FallBack as english
            return list.Find(p => p.LanguageName.StartsWith("en-"));
        }

        private static ResourceDictionary GetSelectedDictionary(LanguageMeta meta)
        {
            if (meta == null)
                return null;

            if (string.IsNullOrEmpty(meta.FilePath))
                throw new ApplicationException("The file path is not set for language " + meta.LanguageName + " in " + meta.AssemblyName);

            // Raised when the file disappears after AvailableLanguages was filled.
            if (!File.Exists(meta.FilePath))
                throw new ApplicationException("Language file was removed while program is running");

            ResourceDictionary rd = InternalLanguageHelper.LoadLanguageFilesAsResourceDictionary(meta.FilePath);
            if(rd != null)
            {
                LanguageMeta m = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(rd);
                if (m != null)
                    m.FilePath = meta.FilePath;
            }

            return rd;
        }

        /// <summary>
        /// Keys come only from referencedDictionary, the current dictionary, so the key set never
        /// changes across switches and keys found only in the language file are dropped. Values are
        /// taken from the language file first, then from defaultDictionary, else they stay an empty
        /// string.
        /// </summary>
        private ResourceDictionary BuildTranslatedDictionary(ResourceDictionary referencedDictionary, LanguageMeta meta,
                                                         Dictionary<string, string> defaultDictionary,
                                                         ResourceDictionary selectedLanguageFileDictionary)
        {
            if (referencedDictionary == null)
                return null;

            ResourceDictionary retVal = new ResourceDictionary();

            foreach (DictionaryEntry item in referencedDictionary)
            {
                // Add Language Meta to Dictionary
                if (item.Key.ToString().EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase)
                        || item.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
                {
                    // If no language file meta is found, a fresh meta with only AssemblyName takes
                    // the slot, so the meta key still exists for GetMetaKey.
                    LanguageMeta newMeta = new LanguageMeta();

                    // At least AssemblyName
                    newMeta.AssemblyName = meta?.AssemblyName;

                    // Refresh with more information from language file
                    if (selectedLanguageFileDictionary != null)
                    {
                        var tmp = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(selectedLanguageFileDictionary);
                        if (tmp != null)
                            newMeta = tmp;
                    }

                    retVal.Add(item.Key, newMeta);
                    continue;
                }

                // Add translated keys from selected language
                string key = (string)item.Key;
                string val = "";
                // Versuch 1: Selektierte Sprache
                if (selectedLanguageFileDictionary != null && selectedLanguageFileDictionary.Contains(key))
                    val = selectedLanguageFileDictionary[key] as string;
                // Versuch 2: Fallback auf Default Entries
                else
                {
                    // Example: key "Ok" is "OK" in the defaults and missing from the file, so the
                    // new dictionary holds "OK"; a key in neither holds "".
                    if (defaultDictionary != null && defaultDictionary.ContainsKey(key))
                        val = defaultDictionary[key];
                }
                retVal.Add(item.Key, val);
            }

            return retVal;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
