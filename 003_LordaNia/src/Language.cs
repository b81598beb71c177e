/*
 * Manages runtime language switching for a WPF application. Init registers one AssemblyLanguage
 * per language ResourceDictionary merged into Application.Current, keyed by assembly name, with
 * the main assembly's registered first. It attaches the .lang files from Assets/Languages as
 * available languages, then chooses and applies a language. Each switch sets the thread culture,
 * then passes the language name to the LocalizedAppInformationHelper and to every
 * AssemblyLanguage, then raises LanguageChanged. The language list and the selection come only
 * from the main assembly. AddDynamicAssembly can register further assemblies later and applies the
 * current language to them at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using AlbeLix.Helper;
using LordaNia.Helper;
using LordaNia.Interface;
using LordaNia.Model;
using CytaLin.Commons.Interfaces;

namespace LordaNia
{
  /// <summary>
  /// Handler type for both LanguageChanged and InitializationFinished. The argument can be null
  /// when no main-assembly language is selected.
  /// </summary>
  public delegate void LanguageChanged(LanguageMeta selectedLanguage);

  public class Language : ILanguage
  {
    #region private

    /// <summary>
    /// Null until Init finds both Application.Current and a main assembly; every use goes through a
    /// null-conditional call.
    /// </summary>
    private LocalizedAppInformationHelper _localizedAppInformationHelper;
    /// <summary>
    /// Source of Languages and SelectedLanguage. It stays null when the main assembly's
    /// Language.xaml is not among the merged dictionaries.
    /// </summary>
    private AssemblyLanguage _mainAssemblyLanguage = null;
    /// <summary>
    /// Holds one entry per assembly, keyed by AssemblyLanguage.Name. Every language switch is
    /// applied to all entries, and Add throws if a second entry has the same name.
    /// </summary>
    private readonly Dictionary<string, AssemblyLanguage> _assemblyLanguages = new Dictionary<string, AssemblyLanguage>();
    private readonly ICytaLin _logger;

    #endregion

    #region properties

    /// <summary>
    /// Only the main assembly's languages are offered; without it, each call returns a new empty
    /// list.
    /// </summary>
    public List<LanguageMeta> Languages => _mainAssemblyLanguage != null ? _mainAssemblyLanguage.AvailableLanguages : new List<LanguageMeta>();
    public LanguageMeta SelectedLanguage => _mainAssemblyLanguage?.SelectedLanguage;

    #endregion

    #region events

    public event LanguageChanged LanguageChanged;
    public event LanguageChanged InitializationFinished;

    #endregion

    #region constructor

    /// <summary>
    /// Initialisiert die Sprachverwaltung mit der am besten passenden Sprache des Systems.
    /// </summary>
    /// <param name="logger">Logger</param>
    public Language(ICytaLin logger)
    {
      _logger = logger;
      Init(null, null);
    }

    public Language(string lang, ICytaLin logger, string mainProjectName = null)
    {
      _logger = logger;
      Init(lang, mainProjectName);
    }

    public void Init(string language, string mainProjectName)
    {
      // The entry assembly is the default. A given project name replaces it with the loaded
      // assembly of exactly that name, or with null if none is loaded.
      Assembly mainAssembly = Assembly.GetEntryAssembly();
      if (!string.IsNullOrEmpty(mainProjectName))
      {
        mainAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(assembly => assembly.GetName().Name == mainProjectName);
      }

      // Without a running WPF application or a resolved main assembly, no dictionaries are
      // collected. Later lookups then return empty strings, and SelectedLanguage stays null.
      if (Application.Current != null && mainAssembly != null)
      {
        _localizedAppInformationHelper = new LocalizedAppInformationHelper();
        _localizedAppInformationHelper.Init(mainAssembly);

        ResourceDictionary mainAppLanguageResourceDictionary = GetMainAppLanguageDictionary(mainAssembly);

        if (mainAppLanguageResourceDictionary != null)
        {
          _mainAssemblyLanguage = new AssemblyLanguage(mainAppLanguageResourceDictionary);
          _assemblyLanguages.Add(_mainAssemblyLanguage.Name, _mainAssemblyLanguage);
        }

        // Order matters here. The main dictionary is registered first so the referenced-dictionary
        // scan can skip it by reference, and .lang files can attach only to assemblies that are
        // already registered.
        FillAssemblyLanguagesFromReferencedLanguageDictionaries(_assemblyLanguages, _mainAssemblyLanguage);

        FillAssemblyLanguagesWithLanguageFiles(GetLangDir(), _assemblyLanguages);
      }

      // An unknown culture name falls back to the best match for the system culture, which is null
      // when no language is available.
      if (!CultureHelper.IsCultureExist(language))
      {
        language = GetBestInitialLanguage();
      }

      // During initialization the culture is applied with isInitProgress set to true, which also
      // overrides the default Language metadata. The language is then set without raising
      // LanguageChanged; InitializationFinished is raised instead.
      SetThreadCulture(language, true);
      LanguageMeta languageAfterInit = SetLanguageInternal(language, false);
      OnInitializationFinished(languageAfterInit);
    }

    /// <summary>
    /// Lädt zu einem übergebenen Assembly die Sprachdateien und fügt diesem der Sprachsammlung hinzu.
    /// Die Sprachdatei muss sich im hinzugefügten Assembly unter "Resources/Languages/Language.xaml" befinden.
    /// </summary>
    /// <param name="assembly">Assembly, welches zusätzlich der Language-Sammlung hinzugefügt werden soll.</param>
    /// <param name="languageFileDirectory">Verzeichnis, aus dem die *.lang-Dateien geladen werden</param>
    public void AddDynamicAssembly(Assembly assembly, string languageFileDirectory = null)
    {
      if (assembly == null)
      {
        throw new ArgumentNullException(nameof(assembly));
      }

      string mainAssemblyName = assembly.GetName().Name;

      ResourceDictionary languageResource = new ResourceDictionary();
      languageResource.Source = new Uri("pack://application:,,,/" + mainAssemblyName + ";component/Resources/Languages/Language.xaml");

      LanguageMeta meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(languageResource);
      if (meta == null)
      {
        throw new KeyNotFoundException("LanguageMeta object not found in referenced ResourceDictionary");
      }

      AssemblyLanguage loadedAssemblyLanguage = new AssemblyLanguage(languageResource);
      // An assembly already registered under the same name is ignored, so repeated calls neither
      // add it again nor merge a second copy.
      if (_assemblyLanguages.ContainsKey(loadedAssemblyLanguage.Name)) { return; }

      // Falls  die languageFileDirectory leer ist oder im System nicht existiert, wird das lokale Sprachverzeichnis "Assets/Languages" genommen.
      if (string.IsNullOrEmpty(languageFileDirectory) || !Directory.Exists(languageFileDirectory)) { languageFileDirectory = GetLangDir(); }
                                                             
      // Language files are matched against a temporary map that holds only the new assembly, so
      // .lang files for already registered assemblies are not appended to their lists a second
      // time.
      FillAssemblyLanguagesWithLanguageFiles(languageFileDirectory, new Dictionary<string, AssemblyLanguage> { { loadedAssemblyLanguage.Name, loadedAssemblyLanguage } });

      _assemblyLanguages.Add(loadedAssemblyLanguage.Name, loadedAssemblyLanguage);

      // Uses a static lock object so concurrent registrations do not change MergedDictionaries at
      // the same time.
      lock (ApplicationCurrentMergeDictionariesLock)
      {
        Application.Current?.Resources.MergedDictionaries.Add(languageResource);
      }

      // A late-added assembly switches to the language already in use, instead of waiting for the
      // next change.
      if (SelectedLanguage != null)
      {
        loadedAssemblyLanguage.SetLanguage(SelectedLanguage.LanguageName);
      }
    }
    #endregion

    #region SetLanguage

    public async System.Threading.Tasks.Task<LanguageMeta> SetLanguage(LanguageMeta lang)
    {
      return await SetLanguage(lang?.LanguageName);
    }

    public async System.Threading.Tasks.Task<LanguageMeta> SetLanguage(string lang)
    {
      // The work runs in a task from Task.Factory.StartNew. Only a TaskCanceledException becomes a
      // null result; any other exception faults the returned task.
      return await System.Threading.Tasks.Task<LanguageMeta>.Factory.StartNew(() =>
      {
        try
        {
          // Null means automatic choice: the language that best matches the current culture is
          // used.
          if (lang == null)
            lang = GetBestInitialLanguage();

          // Selecting the language that is already active returns it without touching cultures or
          // raising LanguageChanged.
          if (SelectedLanguage?.LanguageName == lang)
            return SelectedLanguage;

          SetThreadCulture(lang, false);

          return SetLanguageInternal(lang, true);
        }
        catch (System.Threading.Tasks.TaskCanceledException)
        {
          return null;
        }
      });
    }
    #endregion

    public string GetTranslation(string assemblyName, string key)
    {
      // Returns an empty string for a blank name or key, when nothing is registered, or when the
      // assembly is unknown. Otherwise the lookup is left to that AssemblyLanguage.
      return string.IsNullOrWhiteSpace(assemblyName) || string.IsNullOrWhiteSpace(key) || _assemblyLanguages.Count == 0 || !_assemblyLanguages.ContainsKey(assemblyName)
        ? string.Empty
        : _assemblyLanguages[assemblyName].GetTranslation(key);
    }

    public string GetTranslation(string key)
    {
      if (string.IsNullOrWhiteSpace(key) || _assemblyLanguages.Count == 0)
      {
        return string.Empty;
      }

      // Searches every registered assembly and returns the first non-empty translation in the
      // dictionary's enumeration order. A key defined in several assemblies yields whichever one
      // is reached first.
      foreach (KeyValuePair<string, AssemblyLanguage> assemblyLanguage in _assemblyLanguages)
      {
        if (assemblyLanguage.Value == null) { continue; }
        string translation = assemblyLanguage.Value.GetTranslation(key);

        if (!string.IsNullOrEmpty(translation))
        {
          return translation;
        }
      }

      return string.Empty;
    }

    public bool IsGermanSelected
    {
      get
      {
        if (SelectedLanguage != null && !string.IsNullOrEmpty(SelectedLanguage.LanguageName))
        {
          // Case-insensitive prefix test: "de", "de-AT" and "DE-ch" all count as German.
          if (SelectedLanguage.LanguageName.StartsWith("de", StringComparison.OrdinalIgnoreCase))
          {
            return true;
          }
        }
        return false;
      }
    }

    #region private
    /// <summary>
    /// Releativ zum Programmverzeichnis: Assets/Languages
    /// </summary>
    private string GetLangDir()
    {
      string baseDir = AppDomain.CurrentDomain.BaseDirectory;
      return Path.Combine(baseDir, "Assets", "Languages");
    }

    private void FillAssemblyLanguagesWithLanguageFiles(string langDir, Dictionary<string, AssemblyLanguage> assemblyLanguages)
    {
      if (string.IsNullOrEmpty(langDir))
        return;

      if (!Directory.Exists(langDir))
        return;

      // Reads only files with the .lang extension directly in langDir; subfolders are not
      // searched.
      string[] files = Directory.GetFiles(langDir, "*.lang");

      if (files.Length == 0)
        return;

      foreach (string file in files)
      {
        try
        {
          ResourceDictionary loadedLangResource = InternalLanguageHelper.LoadLanguageFilesAsResourceDictionary(file);

          if (loadedLangResource == null)
          {
            continue;
          }

          LanguageMeta meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(loadedLangResource);

          if (meta == null)
          {
            continue;
          }

          // The file path is stored on the meta so LanguageFileWriter.Save can later write the
          // language back to the same file.
          meta.FilePath = file;

          if (assemblyLanguages != null)
          {
            // A file whose AssemblyName matches no registered assembly is dropped without a log
            // entry.
            if (assemblyLanguages.ContainsKey(meta.AssemblyName))
              assemblyLanguages[meta.AssemblyName].AvailableLanguages.Add(meta);
          }
        }
        catch (Exception e)
        {
            // A failing file is logged and skipped, so one broken file does not stop the others
            // from loading.
            _logger?.Error("Error loading language file: " + file);
            _logger?.Error(e);
        }
      }
    }

    /// <summary>
    /// Lädt das "Language.xaml" jedes Assemblies, welches im Application.Current.Resources.MergedDictionaries (lokates "Language.xaml" und Referenzierten "Language.xaml")" eingebunden wurde.
    /// </summary>
    /// <param name="assemblyLanguages">Dictionary, in welches die geladenen Language-Dateien eingefügt werden.</param>
    /// <param name="mainAssemblyLanguage">Falls die Language.xaml in diesem Projekt schon geladen wurde, muss dieses in nicht ein zweites Mal geladen werden.</param>
    private static void FillAssemblyLanguagesFromReferencedLanguageDictionaries(Dictionary<string, AssemblyLanguage> assemblyLanguages, AssemblyLanguage mainAssemblyLanguage)
    {
      // Requires Application.Current to be non-null. Any merged dictionary whose source ends with
      // /Language.xaml, in any case, counts as a language dictionary.
      List<ResourceDictionary> languageResourceDictionaries = Application.Current.Resources.MergedDictionaries.Where(rd => rd.Source != null && rd.Source.ToString().EndsWith("/Language.xaml", StringComparison.InvariantCultureIgnoreCase)).ToList();

      if (languageResourceDictionaries.Count <= 0) { return; }
      {
        foreach (ResourceDictionary resourceDictionary in languageResourceDictionaries)
        {
          // The main dictionary is skipped by reference because Init has already registered it.
          if (mainAssemblyLanguage != null && mainAssemblyLanguage.ResourceDictionary == resourceDictionary) { continue; }

          AssemblyLanguage assemblyLanguage = new AssemblyLanguage(resourceDictionary);

          assemblyLanguages.Add(assemblyLanguage.Name, assemblyLanguage);
        }
      }
    }

    private static ResourceDictionary GetMainAppLanguageDictionary(Assembly mainAssembly)
    {
      string mainAssemblyName = mainAssembly.GetName().Name;
      // Compares exactly and case-sensitively against the pack URI. A dictionary merged under a
      // differently written URI is not found, and null is returned.
      ResourceDictionary resourceDictionary = Application.Current.Resources.MergedDictionaries.FirstOrDefault(dic => dic.Source != null && dic.Source.ToString() == "pack://application:,,,/" + mainAssemblyName + ";component/Resources/Languages/Language.xaml");

      return resourceDictionary;
    }

    private void OnInitializationFinished(LanguageMeta selectedLanguage)
    {
      if (selectedLanguage != null)
        _logger?.Info(string.Format("Language initialization completed. LanguageName: {0}", selectedLanguage.LanguageName));
      else
        _logger?.Info("Language initialization completed. \"selectedLanguage\" was null.");

      // The log entry is written first, then the event is raised through
      // ViewHelper.ExecuteOnGuiThread.
      ViewHelper.ExecuteOnGuiThread(() => { InitializationFinished?.Invoke(selectedLanguage); });
    }

    private void OnLanguageChanged(LanguageMeta selectedLanguage)
    {
      if (selectedLanguage != null)
        _logger?.Info(string.Format("Language change initiated. LanguageName: {0}", selectedLanguage.LanguageName));
      else
        _logger?.Info("Language change initiated. \"selectedLanguage\" was null.");

      ViewHelper.ExecuteOnGuiThread(() => { LanguageChanged?.Invoke(selectedLanguage); });
    }

    private void SetThreadCulture(string lang, bool isInitProgress)
    {
      // With no language name, the current culture is reused and no thread or window culture is
      // changed; only the init-time metadata override still runs.
      CultureInfo cultureInfo = string.IsNullOrEmpty(lang) ? Thread.CurrentThread.CurrentCulture : new CultureInfo(lang);

      if (!string.IsNullOrEmpty(lang))
      {
        ViewHelper.ExecuteOnGuiThread(() =>
        {
          Thread.CurrentThread.CurrentCulture = cultureInfo;
          Thread.CurrentThread.CurrentUICulture = cultureInfo;

          if (Application.Current?.MainWindow != null)
            Application.Current.MainWindow.Language = XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag);
        });
      }

      if (isInitProgress)
      {
        // Overrides the default Language of FrameworkElement and Run, so elements without an
        // explicit Language format with this culture. This happens only during initialization.
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag)));
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof (Run), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag)));
      }
    }

    private LanguageMeta SetLanguageInternal(string lang, bool invokeLanguageChangedEvent = true)
    {
      // Order: localized app information first, then every AssemblyLanguage, then the event, so
      // handlers see resources that are already switched. The return value is the main assembly's
      // selection, or null if there is none.
      _localizedAppInformationHelper?.SetLocalizedInformationLanguage(lang);

      foreach (AssemblyLanguage assemblyLanguage in _assemblyLanguages.Values)
      {
        assemblyLanguage.SetLanguage(lang);
      }

      if (invokeLanguageChangedEvent)
        OnLanguageChanged(SelectedLanguage);

      return SelectedLanguage;
    }

    private string GetBestInitialLanguage()
    {
      // Example for culture "de-CH": with no exact "de-CH" entry, "de" is tried, then "en", then
      // "en-US" or "en-GB". The exact matches are case-sensitive; the English fallbacks are not.
      CultureInfo ci = CultureInfo.CurrentCulture;
      List<LanguageMeta> availableLanguages = Languages;

      if (availableLanguages == null || !(availableLanguages.Count > 0))
      {
        _logger?.Info("No suitable translation has been found.");
        return null;
      }
      LanguageMeta newLanguageMeta = availableLanguages.Find(p => p.LanguageName == ci.Name);

      if (newLanguageMeta == null)
      {
        string[] langParts = ci.Name.Split(new[] { '-' });

        _logger?.Info(string.Format("Guessing best translation for: {0}", ci.Name));

        if (langParts.Length > 0)
          newLanguageMeta = availableLanguages.Find(p => p.LanguageName == langParts[0]);

        if (newLanguageMeta == null)
          newLanguageMeta = availableLanguages.Find(p => p.LanguageName.Equals("en", StringComparison.InvariantCultureIgnoreCase));
        
        if (newLanguageMeta == null)
          newLanguageMeta = availableLanguages.Find(p => p.LanguageName.Equals("en-US", StringComparison.InvariantCultureIgnoreCase) || p.LanguageName.Equals("en-GB", StringComparison.InvariantCultureIgnoreCase));
      }

      if (newLanguageMeta == null)
      {
        _logger?.Info("No suitable translation has been found.");
        return null;
      }

      _logger?.Info(string.Format("Using following language: {0}", newLanguageMeta.LanguageName));

      return newLanguageMeta.LanguageName;
    }
    #endregion

    internal static readonly object ApplicationCurrentMergeDictionariesLock = new object();
  }
}
