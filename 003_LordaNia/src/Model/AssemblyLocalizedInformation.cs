/*
 * Keeps one assembly's merged language ResourceDictionary together with per-language replacement
 * dictionaries from LocalizedAppInformationHelper. At construction, entries in the replacements
 * are overwritten with same-named entries from the main app's dictionaries. On a language change,
 * the merged dictionary in Application.Current is swapped in place for the best matching
 * replacement.
 */
using System.Collections.Generic;
using System.Windows;
using LordaNia.Helper;

namespace LordaNia.Model
{
  /// <summary>
  /// Eine Instanz pro Assembly mit AssemblyLocalizedInformation, (eingebettet: Resources.Language.xaml), welche dem Application.Instance.MergedDictionaries hinzugefügt wird.
  /// Speichert die Sprach-Metadaten des Assemblies
  /// Injiziert beim setzen der Sprache die zur Sprache dazugehörigen Informationen in das eingebettet Sprach-Dictionary
  /// </summary>
  internal class AssemblyLocalizedInformation
  {
    /// <summary>
    /// Replacement dictionaries keyed by language name, as looked up by
    /// GetBestLocalizedInformationLanguage.
    /// </summary>
    private readonly Dictionary<string, ResourceDictionary> _assemblyDictionaries;

    /// <summary>
    /// Enthält die einzigartigen Namen für den ResourceDictionary-Eintrag des Assemblies
    /// Namenskonvention: assemblyname.Language
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// The dictionary currently merged into Application.Current. After each successful switch it is
    /// the newly merged one, so the next switch can find its index.
    /// </summary>
    private ResourceDictionary ResourceDictionary { get; set; }

    public AssemblyLocalizedInformation(ResourceDictionary resourceDictionary, Dictionary<string, ResourceDictionary> mainAppLanguageFiles)
    {
      ResourceDictionary = resourceDictionary;
      _assemblyDictionaries = new Dictionary<string, ResourceDictionary>();

      LanguageMeta meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(ResourceDictionary);
      // An empty AssemblyName cannot serve as Name, so construction fails with a
      // NullReferenceException that names the source URI.
      if (string.IsNullOrEmpty(meta.AssemblyName))
      {
        throw new System.NullReferenceException("LanguageMeta has no AssemblyName in ResourceDictionary " + ResourceDictionary.Source.AbsoluteUri);
      }

      Name = meta.AssemblyName;
      _assemblyDictionaries = LocalizedAppInformationHelper.GetAssemblyAppLocalizedInformationEntries(Name);
      SetOverwrittenEntries(_assemblyDictionaries, mainAppLanguageFiles);
    }

    /// <summary>
    /// Übersteuert alle Werte in assemblyDictionary mit Werten aus mainAppLanguageDictionary
    /// </summary>
    /// <param name="assemblyDictionaries"></param>
    /// <param name="mainAppLanguageFiles"></param>
    private void SetOverwrittenEntries(Dictionary<string, ResourceDictionary> assemblyDictionaries, Dictionary<string, ResourceDictionary> mainAppLanguageFiles)
    {
      // Nothing is overwritten if the current dictionary, the per-language dictionaries or the
      // main-app files are missing or empty.
      if (ResourceDictionary == null || ResourceDictionary.Count <= 0) { return; }

      if (assemblyDictionaries == null || assemblyDictionaries.Count <= 0) { return; }

      if (mainAppLanguageFiles == null || mainAppLanguageFiles.Count <= 0) { return; }

      foreach (KeyValuePair<string, ResourceDictionary> assemblyDictionary in assemblyDictionaries)
      {
        if (assemblyDictionary.Value == null || assemblyDictionary.Value.Count == 0) { continue; }

        if (!mainAppLanguageFiles.ContainsKey(assemblyDictionary.Key)) { continue; }

        ResourceDictionary assemblyLanguageResourceDictionary = assemblyDictionary.Value;
        ResourceDictionary mainAppLanguageResourceDictionary = mainAppLanguageFiles[assemblyDictionary.Key];

        if (mainAppLanguageResourceDictionary == null || mainAppLanguageResourceDictionary.Count == 0) { continue; }

        // Keys come from the embedded dictionary, not from the per-language one. For example, if
        // it holds "Title" and the main app's "de" dictionary does too, the assembly's "de"
        // dictionary takes the main app's value. The meta key is never overwritten.
        string metaKey = InternalLanguageHelper.GetMetaKey(assemblyLanguageResourceDictionary);
        // überschreibt die Einträge gleichen Namens mit aus den anderen assemblies
        foreach (object keyObj in ResourceDictionary.Keys)
        {
          string key = keyObj as string;

          if (string.IsNullOrEmpty(key)) { continue; }
          if (key.Equals(metaKey, System.StringComparison.OrdinalIgnoreCase)) { continue; }

          if (mainAppLanguageResourceDictionary.Contains(key))
          {
            assemblyLanguageResourceDictionary[key] = mainAppLanguageResourceDictionary[key];
          }
        }
      }
    }

    public void SetLocalizedInformationLanguage(string lang)
    {
      if (string.IsNullOrWhiteSpace(lang) || ResourceDictionary == null || _assemblyDictionaries == null || _assemblyDictionaries.Count <= 0) return;

      if (Application.Current == null) return;

      string bestLocalizedInformationLanguage = GetBestLocalizedInformationLanguage(lang, _assemblyDictionaries);

      if (bestLocalizedInformationLanguage == null)
        return;

      ResourceDictionary newDictionary = _assemblyDictionaries[bestLocalizedInformationLanguage];

      // The new dictionary takes the old one's position, so its precedence among the merged
      // dictionaries is unchanged. If the old one is not merged, nothing is replaced and the
      // tracked dictionary stays the same.
      int index = Application.Current.Resources.MergedDictionaries.IndexOf(ResourceDictionary);

      if (index > -1)
      {
        // Dispatcher.Invoke runs the swap synchronously on the UI thread, so this method can be
        // called from a background task.
        Application.Current.Dispatcher.Invoke(() =>
        {
          Application.Current.Resources.MergedDictionaries[index] = newDictionary;
        });

        ResourceDictionary = newDictionary;
      }
    }

    /// <summary>
    /// Example: "de-AT" is tried, then "de". If neither exists, the single-part "de" falls through
    /// to "en", and null is returned when "en" is missing too. Only the first segment is retried,
    /// so "zh-Hant-TW" goes straight to "zh".
    /// </summary>
    private static string GetBestLocalizedInformationLanguage(string lang, Dictionary<string, ResourceDictionary> localizedInformationEntries)
    {
      if (string.IsNullOrWhiteSpace(lang))
        return null;

      if (localizedInformationEntries == null)
        return null;

      if (localizedInformationEntries.ContainsKey(lang))
        return lang;

      string[] langParts = lang.Split(new[] {'-'});

      if (langParts.Length > 1)
        return GetBestLocalizedInformationLanguage(langParts[0], localizedInformationEntries);

      if (localizedInformationEntries.ContainsKey("en"))
        return "en";

      return null;
    }
  }
}
