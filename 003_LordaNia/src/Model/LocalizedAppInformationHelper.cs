/*
 * Finds the LocalizedInformation dictionaries merged into the running WPF application and pairs
 * each with the main assembly's own LocalizedInformation XAML files, keyed by language name. Init
 * must run first; it reads Application.Current and the main assembly's embedded resources and
 * builds one AssemblyLocalizedInformation per merged dictionary. SetLocalizedInformationLanguage
 * then passes a language name on to each of them. The static helpers read the assembly's
 * ".g.resources" stream, keep the XAML entries under Resources/LocalizedInformation, and parse
 * them into ResourceDictionary objects.
 */
using LordaNia.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;

namespace LordaNia.Model
{
    internal class LocalizedAppInformationHelper
    {
        /// <summary>
        /// Null before Init; each Init call replaces the whole list.
        /// </summary>
        private List<AssemblyLocalizedInformation> _assemblyLocalizedInformations;

        internal void Init(Assembly mainAssembly)
        {
            _assemblyLocalizedInformations = new List<AssemblyLocalizedInformation>();

            var referencedDictionaries = GetReferencedLocalizedInformationDictionaries();
            // Loaded once and shared by every entry built below.
            var appDict = GetAssemblyAppLocalizedInformationEntries(mainAssembly?.GetName().Name);

            foreach (var item in referencedDictionaries)
            {
                AssemblyLocalizedInformation info = new AssemblyLocalizedInformation(item, appDict);
                _assemblyLocalizedInformations.Add(info);
            }
        }

        internal void SetLocalizedInformationLanguage(string lang)
        {
            // Does nothing for a blank language or when Init found no dictionaries or was not
            // called.
            if(!(!string.IsNullOrWhiteSpace(lang) && _assemblyLocalizedInformations != null && _assemblyLocalizedInformations.Count > 0))
                return;

            foreach (var item in _assemblyLocalizedInformations)
            {
                item.SetLocalizedInformationLanguage(lang);
            }
        }

        private static List<ResourceDictionary> GetReferencedLocalizedInformationDictionaries()
        {
            // Needs a running WPF Application; Application.Current is used without a null check.
            // Only merged dictionaries with a Source ending in the LocalizedInformation path,
            // ignoring case, are kept.
            return Application.Current.Resources.MergedDictionaries
                .Where(rd => rd.Source != null && rd.Source.ToString().EndsWith("/Resources/LocalizedInformation/LocalizedInformation.xaml",
                StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Maps LanguageName to the parsed dictionary. A file without a LanguageMeta entry is
        /// skipped; two files with the same language name make Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, ResourceDictionary> GetAssemblyAppLocalizedInformationEntries(string assemblyName)
        {
            Dictionary<string, ResourceDictionary> retVal = new Dictionary<string, ResourceDictionary>();

            // MainAssembly: The LocalizedInformation-Document of the application itself.
            List<ResourceDictionary> resources = GetResourceDictionaries(new List<DictionaryEntry>(GetAppInformationDictionary(assemblyName)));
            if (resources.Count > 0)
            {
                foreach (var item in resources)
                {
                    if (item != null && item.Count > 0)
                    {
                        string metaKey = InternalLanguageHelper.GetMetaKey(item);
                        if (!string.IsNullOrWhiteSpace(metaKey) && item[metaKey] is LanguageMeta)
                        {
                            LanguageMeta languageMeta = item[metaKey] as LanguageMeta;
                            retVal.Add(languageMeta.LanguageName, item);
                        }
                    }
                }
            }

            return retVal;
        }

        private static IEnumerable<DictionaryEntry> GetAppInformationDictionary(string domain)
        {
            // The Assembly has to be referenced!
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.StartsWith(domain + ",",
                StringComparison.InvariantCultureIgnoreCase));
            if (assembly == null)
                throw new ApplicationException(domain + " assembly is not referenced");

            // The application's generated resources live in the manifest resource
            // "<Name>.g.resources"; without it the same exception as for a missing assembly is
            // raised.
            var resourceStream = assembly.GetManifestResourceStream(domain + ".g.resources");
            if (resourceStream == null)
                throw new ApplicationException(domain + " assembly is not referenced");

            var reader = new ResourceReader(resourceStream);
            // Keys are resource paths inside the assembly; only loose .xaml files under
            // Resources/LocalizedInformation are kept, ignoring case.
            var resources = reader.Cast<DictionaryEntry>().Where(r => r.Key.ToString().StartsWith("Resources/LocalizedInformation", StringComparison.InvariantCultureIgnoreCase)
                                                                      && r.Key.ToString().EndsWith(".xaml", StringComparison.InvariantCultureIgnoreCase));

            return resources;
        }

        private static List<ResourceDictionary> GetResourceDictionaries(List<DictionaryEntry> entries)
        {
            List<ResourceDictionary> retVal = new List<ResourceDictionary>();

            if (entries.Count > 0)
            {
                foreach (DictionaryEntry item in entries)
                {
                    // Only entries stored as streams can be parsed; other values are skipped.
                    if (!(item.Value is Stream))
                        continue;

                    // Entries whose XAML root is not a ResourceDictionary are skipped rather than
                    // failing the whole load.
                    ResourceDictionary rd = XamlReader.Load((Stream)item.Value) as ResourceDictionary;
                    if (rd == null)
                        continue;

                    retVal.Add(rd);
                }
            }

            return retVal;
        }
    }
}
