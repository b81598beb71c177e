/*
 * Loads translation files, lets a user edit one language's texts side by side with another, and
 * exports the changed files. LoadFiles reads every .lang file in a folder into _languages, grouped
 * by assembly name, and picks a starting language. FillMetadata then builds one LanguageRow per
 * key across all assemblies through LoadKeys. SetSourceLanguageEx and SetTargetLanguage then fill
 * the Source and Target columns. Those two only write into rows that already exist, so LoadKeys
 * must run first. SaveCommand writes each assembly's changed rows through LanguageFileWriter and
 * can pack the written files into a zip on the desktop.
 */
using AlbeLix.Commands;
using PritaNix.Controls.Dialogs.BeldaTor;
using PritaNix.Controls.Dialogs.BeldaTor.Enums;
using LordaNia;
using LordaNia.Helper;
using LordaNia.IO;
using LordaNia.Model;
using WellaNia.Helper;
using WellaNia.Legacy;
using WellaNia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Language = WellaNia.Model.Language;

namespace WellaNia.ViewModel.ViewModels
{
    /// <summary>
    /// View model bound by the translation editor. Every settable property raises PropertyChanged,
    /// and derived properties are raised by hand from the setters they depend on.
    /// </summary>
    internal class MainViewModel : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Built by both parameterized constructors from a language name and the application log.
        /// </summary>
        private LordaNia.Language _language;

        /// <summary>
        /// Init is not called here, so Rows and CvsRows stay null and only Languages gets its field
        /// initializer.
        /// </summary>
        public MainViewModel()
        { 
        }

        /// <summary>
        /// No files are loaded on this path, so the load button is forced on to let the user pick a
        /// file or folder.
        /// </summary>
        public MainViewModel(string lang)
        {
            Init();

            ShowLoadButton = true;
            _language = new LordaNia.Language(lang, App.Log);
        }

        /// <summary>
        /// If lang is empty, the name of the language LoadFiles picked is used, or null if nothing
        /// was picked. FillMetadata does nothing when given null.
        /// </summary>
        public MainViewModel(string langFileOrFolderPath, string lang)
        {
            Init();
            LanguageMeta targetLang = LoadFiles(langFileOrFolderPath);
            if (string.IsNullOrEmpty(lang))
                lang = targetLang?.LanguageName;
            _language = new LordaNia.Language(lang, App.Log);
            FillMetadata(targetLang);
        }

        private void Init()
        {
            // Culture choices for the new-language dialog, keyed by display name and sorted by it.
            // The invariant culture is dropped because its Name is empty.
            Languages = new ObservableCollection<KeyValuePair<string, CultureInfo>>(CultureInfo.GetCultures(CultureTypes.AllCultures).Select(p => new KeyValuePair<string, CultureInfo>(p.DisplayName, p)).Where(p => !string.IsNullOrEmpty(p.Value.Name)).OrderBy(p => p.Key));

            Rows = new ObservableCollection<LanguageRow>();

            // The view source wraps Rows so that filtering and sorting work on a view and leave
            // the underlying collection untouched.
            CvsRows = new CollectionViewSource();
            CvsRows.Source = Rows;
            // ApplyFilter runs for each row whenever the view refreshes, which the SearchWord
            // setter triggers.
            CvsRows.Filter += ApplyFilter;
        }

        #endregion

        #region Properties

        private string _errorText;
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Computed on every read, so it only updates in the UI when StatusText is raised, as
        /// TargetChangedCommand and FillMetadata do.
        /// </summary>
        public string StatusText
        {
            get
            {
                int count = Rows.Count();
                int translated = 0;
                foreach (LanguageRow row in Rows)
                {
                    // A row counts as translated only if its Target is non-null and non-empty.
                    // Example: 10 rows, 7 with text, gives the format arguments 7 and 10.
                    if (row.Target != null && row.Target.Length != 0)
                        translated++;
                }
                // FindResource throws if the resource key is missing, so the resource dictionary
                // must define this status format with two placeholders.
                string format = Application.Current.FindResource("WellaNia.Status") as string;
                return string.Format(format, translated, count);
            }
        }

        private bool _isError = false;
        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        private string _appName = null;
        public string AppName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
                OnPropertyChanged(nameof(AppName));
            }
        }

        private string _targetApplicationTitleHeader = null;
        public string TargetApplicationTitleHeader
        {
            get
            {
                // Blank or whitespace-only overrides fall back to AppName. Save uses the raw field
                // instead, so a whitespace override would still name the zip.
                if (!string.IsNullOrWhiteSpace(_targetApplicationTitleHeader))
                    return _targetApplicationTitleHeader;
                else
                    return AppName;
            }
            set
            {
                _targetApplicationTitleHeader = value;
                OnPropertyChanged(nameof(TargetApplicationTitleHeader));
            }
        }

        private string _translator = null;
        public string Translator
        {
            get
            {
                return _translator;
            }
            set
            {
                _translator = value;
                OnPropertyChanged(nameof(Translator));
            }
        }

        private float _version = 0.0f;
        public float Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        private string _searchword = null;
        public string SearchWord
        {
            get
            {
                return _searchword;
            }
            set
            {
                _searchword = value;
                OnPropertyChanged(nameof(SearchWord));
                // Changing the search text re-runs the row filter immediately.
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Maps each assembly name to every language loaded for it. Replaced on each LoadFiles call
        /// that finds an existing folder, and read by the column fill, save and new-language code.
        /// </summary>
        private Dictionary<string, List<Language>> _languages = null;
        /// <summary>
        /// Language metas of the selected assembly only. FillMetadata replaces the instance, so
        /// SourceLanguages must be raised afterwards for bindings to pick it up.
        /// </summary>
        private ObservableCollection<LanguageMeta> _languagesToSelect = new ObservableCollection<LanguageMeta>();

        private bool _developerMode = false;
        public bool DeveloperMode
        {
            get
            {
                return _developerMode;
            }
            set
            {
                // ShowLoadButton, ShowSpecialButton and ShowMainButton all read this flag, so each
                // is raised here.
                _developerMode = value;
                OnPropertyChanged(nameof(DeveloperMode));
                OnPropertyChanged(nameof(ShowLoadButton));
                OnPropertyChanged(nameof(ShowSpecialButton));
                OnPropertyChanged(nameof(ShowMainButton));
            }
        }

        private bool _showLoadButton = false;
        public bool ShowLoadButton
        {
            get
            {
                // Developer mode shows the button whatever the stored flag is.
                return _showLoadButton || _developerMode;
            }
            set
            {
                _showLoadButton= value;
                OnPropertyChanged(nameof(ShowLoadButton));
            }
        }

        public ObservableCollection<LanguageMeta> SourceLanguages
        {
            get
            {
                return _languagesToSelect;
            }
        }

        /// <summary>
        /// A fresh collection is built on every read. The current target is added if it is not
        /// among the loaded ones, such as a language just created in the dialog and not yet on
        /// disk. The NewLanguageMeta entry is always appended last as the "add new language"
        /// choice.
        /// </summary>
        public ObservableCollection<LanguageMeta> DestinationLanguages
        {
            get
            {
                var languages = new List<LanguageMeta>(_languagesToSelect);
                if (!languages.Contains(_targetLanguage))
                {
                    languages.Add(_targetLanguage);
                    languages.Sort(new LanguageMetaComparer());
                }
                var newlanguages = new ObservableCollection<LanguageMeta>(languages);
                newlanguages.Add(new NewLanguageMeta());
                return newlanguages;
            }
        }

        public ObservableCollection<KeyValuePair<string, CultureInfo>> Languages { get; set; } = new ObservableCollection<KeyValuePair<string, CultureInfo>>();

        private LanguageMeta _sourceLanguage;
        /// <summary>
        /// The setter stores the value and then SetSourceLanguageEx fills the Source column for
        /// every project from it.
        /// </summary>
        public LanguageMeta SelectedSourceLanguage
        {
            get
            {
                return _sourceLanguage;
            }
            set
            {
                _sourceLanguage = value;
                SetSourceLanguageEx(value);
                OnPropertyChanged(nameof(SelectedSourceLanguage));
            }
        }
        /// <summary>
        /// Used after the dialog picks a culture. If AppName's languages already contain a meta
        /// equal to one with that culture name, it switches to that language. Otherwise it makes a
        /// new meta and file path for it. Nothing happens before files are loaded or when AppName
        /// has no entry.
        /// </summary>
        public void AddNewSelectedTargetLanguage(CultureInfo culture)
        {
            if (culture == null)
                return;

            var languageMeta = new LanguageMeta();
            languageMeta.LanguageName = culture.Name;
            if (_languages == null || AppName == null || !_languages.ContainsKey(AppName))
                return;
            // do we have the language selected? then select it and do not import it, because it already exists!
            if (_languages[AppName].Select(p => p.LanguageMeta).Contains(languageMeta))
            {
                SetTargetLanguage(languageMeta);
            }
            else
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_targetLanguage.FilePath);
                if (fileNameWithoutExtension != null)
                {
                    // now construct a new path based on this old one with a new language
                    languageMeta.FilePath = Path.GetDirectoryName(_targetLanguage.FilePath) + Path.DirectorySeparatorChar + fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.LastIndexOf('.')) + "." + culture.TwoLetterISOLanguageName + ".lang";
                }

                // The new meta keeps the current assembly so its rows are saved into that
                // project's file.
                languageMeta.AssemblyName = _targetLanguage.AssemblyName;
                _targetLanguage = languageMeta;
                OnPropertyChanged(nameof(DestinationLanguages));
                OnPropertyChanged(nameof(SelectedTargetLanguage));
            }

            // A new language matches no loaded Language by name, so SetTargetLanguage leaves every
            // Target cell empty and takes Translator and Version from the fresh meta.
            SetTargetLanguage(_targetLanguage);
            OnPropertyChanged(nameof(SelectedTargetLanguage));
            sortList(false);
            // Switching language discards the modified state, since the Target column was just
            // reloaded.
            IsModified = false;
        }
        private LanguageMeta _targetLanguage;
        public LanguageMeta SelectedTargetLanguage
        {
            get
            {
                return _targetLanguage;
            }
            set
            {
                // The NewLanguageMeta entry only opens the dialog. The actual language arrives
                // later through LanguageChangedCommand.
                if (value is NewLanguageMeta)
                {
                    // the user wants to add a new language with the new language option
                    _targetLanguage = _sourceLanguage;
                    // The combo box is pointed back at the source language so the "new" entry does
                    // not stay selected.
                    OnPropertyChanged(nameof(SelectedTargetLanguage));

                    ShowChooseLanguageDialog();
                    IsModified = false;
                    return;
                }

                // A normal choice reloads the Target column from that language's files,
                // overwriting any unsaved edits, so the modified flag is cleared too.
                _targetLanguage = value;
                SetTargetLanguage(_targetLanguage);
                OnPropertyChanged(nameof(SelectedTargetLanguage));
                IsModified = false;
            }
        }

        private CultureInfo ShowChooseLanguageDialog()
        {
            // The dialog command is supplied by the view through
            // ShowLanguageSelectionDialogCommand. If none is set, nothing is shown.
            ShowLanguageSelectionDialogCommand?.Execute(null);
            return new CultureInfo("DE");
        }

        private System.Windows.Data.CollectionViewSource _cvsRows;
        internal CollectionViewSource CvsRows
        {
            get
            {
                return _cvsRows;
            }
            set
            {
                _cvsRows = value;
            }
        }

        /// <summary>
        /// The filtered and sorted view over Rows that the grid binds to.
        /// </summary>
        public ICollectionView AllRows
        {
            get
            {
                return CvsRows.View;
            }
        }

        /// <summary>
        /// Holds the rows. Each row is one key of one project, and its Source and Target text
        /// change as the languages change.
        /// </summary>
        internal ObservableCollection<LanguageRow> _rows;
        public ObservableCollection<LanguageRow> Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
                OnPropertyChanged(nameof(Rows));
            }
        }

        #endregion

        #region Commands

        private RelayCommand _targetChangedCommand;
        public ICommand TargetChangedCommand
        {
            get
            {
                if (_targetChangedCommand == null)
                {
                    // Marks unsaved edits, which LoadFileCommand later asks about, and recounts
                    // the translated rows in the status text.
                    _targetChangedCommand = new RelayCommand(o =>
                    {
                        IsModified = true;
                        OnPropertyChanged(nameof(StatusText));
                    });
                }
                return _targetChangedCommand;
            }
        }

        #region Dialog commands

        private RelayCommand _languageChangeCancelCommand;
        public ICommand LanguageChangeCancelCommand
        {
            get
            {
                if (_languageChangeCancelCommand == null)
                {
                    // Runs the view's dialog command again without choosing a culture, so the
                    // target selection stays as the NewLanguageMeta branch left it.
                    _languageChangeCancelCommand = new RelayCommand(o =>
                    {
                        ShowLanguageSelectionDialogCommand?.Execute(null);
                    });
                }
                return _languageChangeCancelCommand;
            }
        }

        private RelayCommandGeneric<CultureInfo> _languageChangedCommand;
        public ICommand LanguageChangedCommand
        {
            get
            {
                if (_languageChangedCommand == null)
                {
                    // Adds or selects the chosen culture as the target, then runs the view's
                    // dialog command again.
                    _languageChangedCommand = new RelayCommandGeneric<CultureInfo>(selectedLanguage =>
                    {
                        AddNewSelectedTargetLanguage(selectedLanguage);
                        ShowLanguageSelectionDialogCommand?.Execute(null);
                    });
                }
                return _languageChangedCommand;
            }
        }

        #endregion

        #region Save Logic

        private bool _isModified = false;
        /// <summary>
        /// Set by TargetChangedCommand. Cleared by every target language switch and at the end of
        /// every save attempt.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                _isModified = value;
                OnPropertyChanged(nameof(IsModified));
            }
        }

        private RelayCommand _loadFileCommand;
        public ICommand LoadFileCommand
        {
            get
            {
                if (_loadFileCommand == null)
                    _loadFileCommand = new RelayCommand(o =>
                    {
                        // The data-loss prompt appears only when a target is selected and edits
                        // exist. Answering No keeps the current data and loads nothing.
                        if (SelectedTargetLanguage == null || !IsModified || MessageBox.Show(Application.Current.FindResource("WellaNia.PossibleDataLossDescription") as string, Application.Current.FindResource("WellaNia.PossibleDataLoss") as string, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            string path = PathSelectionHelper.SelectLanguageFilePath(Application.Current.FindResource("WellaNia.SelectLanguageFile") as string);
                            // If the chosen path is neither an existing file nor an existing
                            // folder, LoadFiles returns null and FillMetadata leaves the current
                            // state as it is.
                            FillMetadata(LoadFiles(path));
                        }
                    });
                return _loadFileCommand;
            }
        }
        /// <summary>
        /// Accepts either one .lang file or a folder. A file means its whole folder is loaded and
        /// that file's language is preferred. Returns the meta to start with, or null when the
        /// folder is missing, has no .lang files, or nothing matched the selection rule.
        /// </summary>
        private LanguageMeta LoadFiles(string langFileOrFolderPath)
        {
            string selectedFilePath = null;
            string folderPath = null;
            if (File.Exists(langFileOrFolderPath))
            {
                // okay, directly a file was given, so the file must be selected and every lang file int the
                // given folderpath
                folderPath = Path.GetDirectoryName(langFileOrFolderPath);
                selectedFilePath = langFileOrFolderPath;
            }
            else if ((Directory.Exists(langFileOrFolderPath)))
            {
                folderPath = langFileOrFolderPath;
            }

            // folderPath is still null when the path was neither a file nor a folder, and
            // Directory.Exists(null) is false, so _languages is left unchanged.
            if (Directory.Exists(folderPath))
            {
                var hasError = false;
                // Old data is dropped as soon as the folder exists, even if it turns out to hold
                // no .lang files.
                _languages = new Dictionary<string,List<Language>>();
                // Only the folder itself is searched, not its subfolders.
                var files = Directory.GetFiles(folderPath, "*.lang");
                if (files.Length > 0)
                {
                    LanguageMeta selected = null;
                    foreach (var file in files)
                    {
                        try
                        {
                            // Read as plain XML, not as XAML: files from others could make any object.
                            ResourceDictionary dictionary = LegacyLanguageSerializationHelper.ConvertOldLanguageFile(file);

                            if (dictionary != null)
                            {
                                var meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(dictionary);
                                if (meta != null)
                                {
                                    // try to select english as first, so we ever have en
                                    // or search for selected file to select this first
                                    if ((string.IsNullOrEmpty(selectedFilePath) && meta.LanguageName.Equals("en")) || (!string.IsNullOrEmpty(selectedFilePath) && file.Equals(selectedFilePath, StringComparison.InvariantCultureIgnoreCase)))
                                        selected = meta;

                                    // The real path is kept so saves and new-language paths are
                                    // built next to the loaded file.
                                    meta.FilePath = file;

                                    // Languages are grouped by assembly name, which later becomes
                                    // each row's Project.
                                    if (_languages.ContainsKey(meta.AssemblyName))
                                    {
                                        _languages[meta.AssemblyName].Add(new Language(meta, dictionary));
                                    }
                                    else
                                    {
                                        _languages.Add(meta.AssemblyName, new List<Language>() { new Language(meta, dictionary) });
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            App.Log.Error($"Error loading lang file: {file}{Environment.NewLine}Exception: {e}");
                            hasError = true;
                        }
                    }
                    if (hasError)
                    {
                        App.ShowErrorDialog();
                    }
                    return selected;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the header fields from the chosen meta. When its assembly is among the loaded
        /// ones, it rebuilds the language choices and rows and fills both columns with that
        /// language. A null meta changes nothing.
        /// </summary>
        private void FillMetadata(LanguageMeta selected)
        {
            if (selected != null)
            { 
                AppName = selected.AssemblyName;
                Translator = selected.Translator;
                Version = selected.Version;

                if (_languages != null && _languages.ContainsKey(selected.AssemblyName))
                {
                    var list = _languages[selected.AssemblyName];
                    _languagesToSelect = new ObservableCollection<LanguageMeta>(list.Select(x => x.LanguageMeta));

                    // Rows must exist before the columns are filled, because both fill methods
                    // only write into existing rows.
                    LoadKeys();

                    SetSourceLanguageEx(selected);
                    SetTargetLanguage(selected);
                    sortList(false);
                }

                // DestinationLanguages is rebuilt on each read, so raising it makes the combo box
                // pick up the new list.
                OnPropertyChanged(nameof(SourceLanguages));
                OnPropertyChanged(nameof(DestinationLanguages));
                OnPropertyChanged(nameof(StatusText));
            }
        }

        /// <summary>
        /// Assigning CustomSort re-sorts the view at once. The flag goes to LanguageRowComparer:
        /// true from SortCommand, false after loading or switching language. The cast expects the
        /// default view to be a ListCollectionView.
        /// </summary>
        private void sortList(bool showUntranslatedFirst)
        {
            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(AllRows);
            
            lcv.CustomSort = new LanguageRowComparer(showUntranslatedFirst);
        }

        /// <summary>
        /// Clears the rows and rebuilds them from every loaded assembly, not just AppName, so the
        /// grid lists keys of all projects.
        /// </summary>
        private void LoadKeys()
        {
            Rows.Clear();
            foreach(var item in _languages)
            {
                LoadKeysForProject(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Each language file of a project can hold different keys, so keys are collected from all
        /// of them. Rows.Contains decides what counts as a duplicate through LanguageRow's
        /// equality, and the check is a linear scan for each key.
        /// </summary>
        private void LoadKeysForProject(string project, List<Language> list)
        {
            // keys mostly come from every language file, however we should take all of them
            if (list != null && list.Count > 0)
            {
                foreach(var itemLang in list)
                {
                    ResourceDictionary dictionary = itemLang.LanguageDictionary;
                    if (dictionary != null)
                    {
                        foreach (System.Collections.DictionaryEntry entry in dictionary)
                        {
                            // Metadata entries are stored in the same dictionary and are not
                            // translatable, so they get no row.
                            if (entry.Key.ToString().EndsWith(".LanguageMeta") || entry.Key.ToString().Equals("LanguageMeta"))
                                continue;

                            LanguageRow r = new LanguageRow();
                            r.Key = entry.Key.ToString();
                            r.Project = project;
                            if (!Rows.Contains(r))
                                Rows.Add(r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each project, Source is taken from that project's file in the source language, key
        /// by key, falling back to its "en" file. Example: source "de", key missing in project X's
        /// de file but present in its en file, so the en text is shown. A key in neither gives
        /// null.
        /// </summary>
        private void SetSourceLanguageEx(LanguageMeta source)
        {
            // check if we have anything to set
            if (Rows != null && Rows.Count > 0)
            {
                if (source != null && _languages != null && _languages.Count > 0)
                {
                    foreach (KeyValuePair<string, List<Language>> pair in _languages)
                    {
                        Language sourceLang = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals(source.LanguageName));
                        Language defaultLang = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals("en"));

                        ResourceDictionary sourceDictionary = null;
                        if (sourceLang != null)
                            sourceDictionary = sourceLang.LanguageDictionary;

                        ResourceDictionary defaultDictionary = null;
                        if (defaultLang != null)
                            defaultDictionary = defaultLang.LanguageDictionary;

                        var rows = Rows.Where(p => string.Equals(p.Project, pair.Key)).ToList();
                        if (rows.Count > 0)
                        {
                            foreach (var row in rows)
                            {
                                string text = null;
                                if (sourceDictionary != null)
                                {
                                    // The ResourceDictionary indexer gives null for a missing key,
                                    // and "as string" gives null for a non-string value, so both
                                    // cases fall through to the "en" lookup.
                                    text = sourceDictionary[row.Key] as string;
                                }
                                if (text == null && defaultDictionary != null)
                                {
                                    text = defaultDictionary[row.Key] as string;
                                }
                                row.Source = text;
                            }
                        }
                    }
                }
                else
                {
                    // A null source, or no loaded languages, empties the whole Source column.
                    foreach (LanguageRow row in Rows)
                    {
                        row.Source = null;
                    }
                }
            }

            _sourceLanguage = source;
            OnPropertyChanged(nameof(SelectedSourceLanguage));
        }

        /// <summary>
        /// A null target is ignored completely. Unlike the source column there is no "en" fallback,
        /// because an empty Target is what marks a key as untranslated.
        /// </summary>
        private void SetTargetLanguage(LanguageMeta target)
        {
            if (target != null)
            {
                // check if we have anything to set
                if (Rows != null && Rows.Count > 0)
                {
                    // first clear all
                    foreach (LanguageRow row in Rows)
                        row.Target = null;

                    if (_languages != null && _languages.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<Language>> pair in _languages)
                        {
                            Language lang = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals(target.LanguageName));

                            if (lang != null)
                            {
                                ResourceDictionary langDictionary =  new ResourceDictionary();

                                if (lang.LanguageDictionary != null)
                                    langDictionary = lang.LanguageDictionary;

                                // Rows are matched by the language's AssemblyName, the same value
                                // used as the grouping key and row Project.
                                var rows = Rows.Where(p => string.Equals(p.Project, lang.LanguageMeta.AssemblyName)).ToList();
                                if (rows.Count > 0)
                                { 
                                    foreach(var row in rows)
                                    {
                                        string text = null;
                                        if (langDictionary != null)
                                        { 
                                            text = langDictionary[row.Key] as String;
                                        }
                                        row.Target = text;
                                    }
                                }
                            }
                        }
                    }
                }
                _targetLanguage = target;
                // The header's translator and version follow the chosen target, replacing whatever
                // was typed for the previous one.
                Translator = target.Translator;
                Version = target.Version;
                OnPropertyChanged(nameof(SelectedTargetLanguage));
            }
        }

        /// <summary>
        /// True when saving would change the file. That is the case when there is no old file, when
        /// an old non-meta key is missing from the new values, when a value differs, or when a new
        /// key is absent from the old file. Example: old {A:"x", B:"y"} and new {A:"x"} returns
        /// true because B is missing. Emptied cells are left out of newValues, so clearing a
        /// translation counts as a change.
        /// </summary>
        private static bool ChangesExist(ResourceDictionary oldDictionary, Dictionary<string, string> newValues)
        {
            if (oldDictionary == null) return true;
            var keynameMeta = InternalLanguageHelper.GetMetaKey(oldDictionary);
            foreach (var entry in oldDictionary)
            {
                string key = (string)((System.Collections.DictionaryEntry)entry).Key;
                if (key.Equals(keynameMeta))
                    continue;

                if (!newValues.ContainsKey(key)) return true;
                string newValue = newValues[key];
                string oldValue = ((System.Collections.DictionaryEntry)entry).Value as String;
                // A non-string old value becomes null, which never equals the new string, so it
                // counts as changed.
                if (!newValue.Equals(oldValue)) return true;
            }
            foreach (KeyValuePair<string, string> newValue in newValues)  
            {
                if (!oldDictionary.Contains(newValue.Key)) return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the rows of AppName, plus rows with no project, in the target language. The
        /// existing file is matched by CultureInfo. ToDictionary throws on a repeated key, and
        /// SaveCommand's catch turns that into the error dialog.
        /// </summary>
        private void SaveMainAssemblyLanguageFile(LanguageMeta selectedMainLanguageMeta, ref List<string> filesToStore)
        {
            var langrows = Rows.Where(p => (string.IsNullOrEmpty(p.Project) || p.Project.Equals(AppName)) && !string.IsNullOrEmpty(p.Target));
            var languages = _languages[AppName];
            var selected = languages.Find(p => p.LanguageMeta.CultureInfo.Equals(selectedMainLanguageMeta.CultureInfo));
            var value = langrows.ToDictionary(p => p.Key, s => s.Target);
            if (value.Count > 0 && ChangesExist(selected?.LanguageDictionary, value))
            {
                selectedMainLanguageMeta.Translator = Translator;
                // The meta passed in is SelectedTargetLanguage, so this bumps the same object
                // before writing. Example: version 1 is written as 2, and the header shows 2.
                Version = ++SelectedTargetLanguage.Version;
                selectedMainLanguageMeta.DateOfTranslation = DateTime.Now;
                // LanguageFileWriter.Save returns the path of the written file, which is collected
                // for the optional zip export.
                filesToStore.Add(LanguageFileWriter.Save(selectedMainLanguageMeta, value));
            }
        }

        /// <summary>
        /// Same as the main save but for another assembly. Its metadata is read from that
        /// assembly's loaded dictionary and then bumped, or created fresh when it has no file in
        /// this language.
        /// </summary>
        private void SaveOtherLanguageFile(string assemblyName, LanguageMeta selectedMainLanguageMeta, ref List<string> filesToStore)
        {
            var langrows = Rows.Where(p => string.Equals(p.Project, assemblyName) && !string.IsNullOrEmpty(p.Target));
            var languages = _languages[assemblyName];
            var selected = languages.Find(p => p.LanguageMeta.CultureInfo.Equals(selectedMainLanguageMeta.CultureInfo));
            var value = langrows.ToDictionary(p => p.Key, s => s.Target);
            if (value.Count > 0 && ChangesExist(selected?.LanguageDictionary, value))
            {
                LanguageMeta meta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(selected?.LanguageDictionary);
                if (meta != null)
                {
                    meta.Version++;
                    meta.Translator = Translator;
                    meta.DateOfTranslation = DateTime.Now;
                }
                else
                {
                    // we have a new language file, which probably shouldnt exist, because it was not inside the given language folder
                    meta = new LanguageMeta();
                    meta.LanguageName = selectedMainLanguageMeta.LanguageName;
                    meta.AssemblyName = assemblyName;
                    meta.Version = 1;
                    meta.Translator = Translator;
                    meta.DateOfTranslation = DateTime.Now;
                    // The new file sits next to the main target file. Example: main
                    // "C:\l\App.de.lang" and assembly "Lib" give "C:\l\Lib.de.lang".
                    meta.FilePath = Path.Combine(Path.GetDirectoryName(selectedMainLanguageMeta.FilePath), assemblyName + "." + meta.CultureInfo.TwoLetterISOLanguageName + ".lang");
                }
                filesToStore.Add(LanguageFileWriter.Save(meta, value));
            }
        }

        /// <summary>
        /// The main assembly is saved first, then every other assembly. Any exception empties the
        /// list so no archive is offered. The modified flag is cleared in every case. The command
        /// can only run once a target language is set.
        /// </summary>
        private RelayCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new RelayCommand(o =>
                    {
                        var selected = SelectedTargetLanguage;
                        List<string> filesToStore = new List<string>();
                        try
                        {
                            SaveMainAssemblyLanguageFile(selected, ref filesToStore);

                            foreach (KeyValuePair<string, List<Language>> langs in _languages)
                            {
                                // AppName was already handled by the main save, so it is skipped
                                // here.
                                if (langs.Key.Equals(AppName))
                                    continue;

                                SaveOtherLanguageFile(langs.Key, selected, ref filesToStore);
                            }
                        }
                        catch (Exception)
                        {
                            filesToStore.Clear();
                            BeldaTor.ShowDialog(Application.Current.FindResource("WellaNia.ErrorWhileSaving") as string, null, MessageBoxButton.OK, BeldaTorImage.Error);
                        }

                        if (filesToStore.Count > 0)
                        {

                            // Exporting to the desktop is optional. The files already written by
                            // the save steps stay where they were written either way.
                            var result = BeldaTor.ShowDialog(Application.Current.FindResource("WellaNia.SaveToDesktop") as string, "Info", MessageBoxButton.YesNo, BeldaTorImage.Information);

                            if (result == MessageBoxResult.Yes)
                            {
                                Save(filesToStore);
                            }
                        }

                        IsModified = false;
                    }, o =>
                    {
                        return _targetLanguage != null;
                    });
                return _saveCommand;
            }
        }

        /// <summary>
        /// Packs the saved files into a zip named after the title override, or else the assembly
        /// name, on the desktop. With no zip present, a new one is created. If the zip exists but
        /// none of its entries share a name with the files, the files are added. If names overlap,
        /// the user chooses between replacing those entries and writing a new numbered zip.
        /// </summary>
        private void Save(List<string> filesToStore)
        {
            var selected = SelectedTargetLanguage;
            string assemblyName = selected.AssemblyName;
            if (!string.IsNullOrEmpty(_targetApplicationTitleHeader))
                assemblyName = _targetApplicationTitleHeader;

            var destinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{assemblyName}.zip");

            if (File.Exists(destinationPath))
            {
                if ( HasExistingTranslationsInZip(filesToStore, destinationPath))
                {
                    var result = BeldaTor.ShowDialog(Application.Current.FindResource("WellaNia.TranslationExists") as string, "Info", MessageBoxButton.YesNo, BeldaTorImage.Information);
                    if (result == MessageBoxResult.Yes)
                        UpdateArchive(filesToStore, destinationPath);
                    else
                    {
                        var counter = 1;
                        var success = false;
                        do
                        {
                            // The counter starts at 1 and is increased before the first check, so
                            // the first name tried is "App(2).zip". Example: App.zip and
                            // App(2).zip exist, so App(3).zip is written.
                            counter++;
                            // create a new save
                            var destinationPathNew = Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.Desktop)}", $"{assemblyName}({counter}).zip");
                            if (!File.Exists(destinationPathNew))
                            {
                                CreateOrOverrideArchive(filesToStore, $"{destinationPathNew}");
                                success = true;
                            }
                        }
                        while (!success);
                    }
                }
                else
                {
                    UpdateArchive(filesToStore, destinationPath);
                }
            }
            else
            {
                CreateOrOverrideArchive(filesToStore, destinationPath);
            }
        }

        /// <summary>
        /// Compares file names only, with no folder part, against the archive's entry names, and
        /// reports whether any of them match.
        /// </summary>
        private bool HasExistingTranslationsInZip(List<string> filesToStore, string destinationPath)
        {
            bool conflicting = false;
            using (var zipStream = System.IO.Compression.ZipFile.Open(destinationPath, System.IO.Compression.ZipArchiveMode.Read))
            {
                foreach (var file in filesToStore)
                {
                    var name = Path.GetFileName(file);
                    var entry = zipStream.GetEntry(name);
                    if (entry != null)
                    {
                        conflicting = true;
                    }
                }
            }

            return conflicting;
        }

        /// <summary>
        /// ZipArchive lets two entries share a name, so an existing entry is deleted before the new
        /// file is added to keep one copy per name.
        /// </summary>
        private void UpdateArchive(List<string> filesToStore, string destinationPath) {
            using (var zipStream = System.IO.Compression.ZipFile.Open(destinationPath, System.IO.Compression.ZipArchiveMode.Update))
            {
                foreach (var file in filesToStore)
                {
                    var name = Path.GetFileName(file);
                    var entry = zipStream.GetEntry(name);
                    if (entry != null)
                    {
                        entry.Delete();
                    }
                    zipStream.CreateEntryFromFile(file, name);
                }
            }
        }

        /// <summary>
        /// ZipArchiveMode.Create throws if the file already exists, so any existing file is deleted
        /// first.
        /// </summary>
        private void CreateOrOverrideArchive(List<string> filesToStore, string destinationPath)
        {
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }
            using (var zipStream = System.IO.Compression.ZipFile.Open(destinationPath, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var file in filesToStore)
                {
                    zipStream.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Nothing is raised when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Dialog Properties
        private RelayCommand _showLanguageSelectionDialog = null;
        /// <summary>
        /// Supplied by the view to open and close the language dialog. Every use checks it for
        /// null, so without it the new-language choice only resets the selection.
        /// </summary>
        public RelayCommand ShowLanguageSelectionDialogCommand
        {
            get
            {
                return _showLanguageSelectionDialog;
            }

            set
            {
                _showLanguageSelectionDialog = value;
                OnPropertyChanged(nameof(ShowLanguageSelectionDialogCommand));
            }
        }

        #endregion

        #region ShowSpecialPage

        private bool _showSpecialPage = false;

        public bool ShowSpecialPage
        {
            get
            {
                return _showSpecialPage;
            }

            // The two page buttons depend on this flag, so both are raised with it.
            set
            {
                _showSpecialPage = value;
                OnPropertyChanged(nameof(ShowSpecialPage));
                OnPropertyChanged(nameof(ShowSpecialButton));
                OnPropertyChanged(nameof(ShowMainButton));
            }
        }

        /// <summary>
        /// The special-page button and the main-page button are never shown together, and neither
        /// appears outside developer mode.
        /// </summary>
        public bool ShowSpecialButton
        {
            get
            {
                return DeveloperMode && !ShowSpecialPage;
            }
        }

        public bool ShowMainButton
        {
            get
            {
                return DeveloperMode && ShowSpecialPage;
            }
        }

        private RelayCommand _showSpacialPageCommand;
        public ICommand ShowSpecialPageCommand
        {
            get
            {
                if (_showSpacialPageCommand == null)
                {
                    _showSpacialPageCommand = new RelayCommand(o =>
                    {
                        // Switches between the main page and the special page.
                        ShowSpecialPage = !ShowSpecialPage;
                    });
                }
                return _showSpacialPageCommand;
            }
        }
        #endregion

        #region sorting
        private RelayCommand _sortCommand;
        public ICommand SortCommand
        {
            get
            {
                if (_sortCommand == null)
                {
                    _sortCommand = new RelayCommand(o =>
                    {
                        // The only caller that passes true to sortList. Loading and language
                        // switches pass false.
                        sortList(true);
                    });
                }
                return _sortCommand;
            }
        }
        #endregion

        #region Filter

        private void OnFilterChanged()
        {
            // Refresh re-runs ApplyFilter on every row of Rows.
            CvsRows.View.Refresh();
        }

        /// <summary>
        /// Shows every row when the search is empty or whitespace. Otherwise a row stays if its
        /// key, source or target contains the search text in any letter case. Example: "save" keeps
        /// a row with key "Menu.Save". Null texts never match.
        /// </summary>
        void ApplyFilter(object sender, FilterEventArgs e)
        {
            LanguageRow data = (LanguageRow)e.Item;

            if( string.IsNullOrWhiteSpace(SearchWord) || SearchWord.Length == 0)
            {
                e.Accepted = true;
                return;
            }

           bool keyMatch = data.Key != null ? data.Key.IndexOf(SearchWord, StringComparison.OrdinalIgnoreCase) >= 0 : false;
           bool sourceMatch = data.Source != null ? data.Source.IndexOf(SearchWord, StringComparison.OrdinalIgnoreCase) >= 0 : false;
           bool targetMatch = data.Target != null ? data.Target.IndexOf(SearchWord, StringComparison.OrdinalIgnoreCase) >= 0 : false;

            e.Accepted = (keyMatch | sourceMatch | targetMatch);
        }
        #endregion
    }
}
