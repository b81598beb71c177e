/*
 * A shared base view model for the settings screens. It holds the settings, the logger, the
 * application information and an optional LanguageViewModel; language changes are written back
 * into the settings and saved. It builds support commands that zip system information to the
 * desktop, open the contact form, start the steps recorder or open the translator. It also builds
 * update commands that run EltaNoManager and report each step through UpdateDownloadText. At
 * design time, placeholder settings and app information are used instead of the constructor
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AlbeLix;
using AlbeLix.Commands;
using AlbeLix.Extensions;
using AlbeLix.Extensions.System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using AlbeLix.ViewModels;
using MinoDor.Helper;
using LordaNia;
using LordaNia.ViewModels;
using CytaLin.Commons.Interfaces;
using EltaNo;
using EltaNo.Model;
using EltaNo.Model.Enums;
using EltaNo.Model.Interfaces;
using EltaNo.Model.Models;
using EltaNo.Model.Remote;
using EltaNo.Model.Remote.Interfaces;

namespace MinoDor.ViewModel.ViewModels.Settings
{
   /// <summary>
   /// class that implements common setting properties and commands needed amongst all settings screens 
   /// </summary>
   public abstract class SettingsViewModelBase : BaseViewModel
   {
      // fields
      protected readonly ISettings Settings;
      /// <summary>
      /// This field stays null at design time, because only the non-design branch of the
      /// constructor assigns it.
      /// </summary>
      protected readonly ICytaLin Logger;
      private RelayCommand _openTranslatorCommand;
      private RelayCommand _collectSystemInformationCommand;
      private RelayCommand _contactSupportCommand;
      private RelayCommand _openUpdateUriCommand;
      private RelayCommand _startProblemStepsRecorderCommand;
      /// <summary>
      /// The manager is created on the first update search and reused by every later search.
      /// </summary>
      private IEltaNoManager _eltaNoManager;
      /// <summary>
      /// This URI is set only when a check reports an update that is not Direct. Each new search
      /// clears it, and OpenUpdateUriCommand reads it when it runs.
      /// </summary>
      private Uri _manualUpdateUri;
      private string _collectSystemInformationInfo;
      /// <summary>
      /// While this flag is true, CanCollectSystemInformation returns false, so the collect command
      /// is disabled. It is reset on the UI thread after the collection finishes.
      /// </summary>
      private bool _collectSystemInformationOngoing = false;

      protected string UserEmail;
      /// <summary>
      /// These extra paths are handed to SystemInfoHelper.WriteSysInfoToFile. The list is
      /// protected, so derived screens can add entries before a collection runs.
      /// </summary>
      protected List<string> AdditionalLogFiles = new List<string>();
      private ICommand _searchForUpdateCommand;
      private bool _updateIsAvailable;
      private string _updateDownloadText;

      /// <summary>
      /// base constructor with needed elements for all settings screens
      /// </summary>
      /// <param name="appInfo">language to show</param>
      /// <param name="settings">application settings</param>
      /// <param name="logger">logger to use</param>
      /// <param name="language">application language</param>
      /// <param name="userEmail">user email to report issues or fill in contact form</param>
      protected SettingsViewModelBase(AppInformation appInfo, ISettings settings, ICytaLin logger, Language language, string userEmail)
      {
         UpdateIsAvailable = false;
         RedirectUpdateIsAvailable = false;
         _manualUpdateUri = null;
         // At design time the logger, user email and LanguageViewModel stay null, and the progress
         // format string is never loaded.
         if (DebugHelper.IsDesignTime())
         {
            Settings = new BaseSettings();
            AppInformation = new AppInformation { Version = 100, CompanyName = "Awesome" };
         }
         else
         {
            Settings = settings;
            AppInformation = appInfo;
            Logger = logger;
            UserEmail = userEmail;

            // Without a language, LanguageViewModel stays null; later calls reach it through ?. so
            // that they skip it instead of throwing.
            if (language != null)
            {
               LanguageViewModel = new LanguageViewModel(Logger, language);
               LanguageViewModel.PropertyChanged += _languageViewModel_PropertyChanged;
            }
            // The format string must be loaded before any download progress is reported in
            // SearchForUpdateCommand.
            UpdateProgressString();
         }
      }

      private void _languageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // The handler reacts only to CurrentLanguage changes whose name differs from the stored
         // one. For example, if the settings already hold the selected language name, nothing is
         // saved or reloaded.
         if (e.PropertyName.Equals(nameof(LanguageViewModel.CurrentLanguage)) && LanguageViewModel.CurrentLanguage?.LanguageName != Settings.Language)
         {
            Settings.Language = LanguageViewModel.CurrentLanguage?.LanguageName;
            SaveSettings();
            // The progress format string is fetched again so that download progress appears in the
            // newly chosen language.
            UpdateProgressString();
         }
      }

      /// <summary>
      /// This composite format string has two placeholders, filled with the downloaded size and the
      /// total size in the Downloading case.
      /// </summary>
      private string _updateDownloadProgressText;
      private bool _redirectUpdateIsAvailable;

      private void UpdateProgressString()
      {
         _updateDownloadProgressText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.DownloadProgress") as string;
      }

      /// <summary>
      /// application information
      /// </summary>
      public AppInformation AppInformation { get; }

      /// <summary>
      /// language model of settings
      /// </summary>
      public LanguageViewModel LanguageViewModel { get; }

      /// <summary>
      /// true if update is available
      /// </summary>
      public bool UpdateIsAvailable
      {
         get => _updateIsAvailable;
         set => SetProperty(ref _updateIsAvailable, value);
      }

      /// <summary>
      /// true if update for eltano_redirect is available
      /// </summary>
      public bool RedirectUpdateIsAvailable
      {
         get => _redirectUpdateIsAvailable;
         set => SetProperty(ref _redirectUpdateIsAvailable, value);
      }
      /// <summary>
      /// the version of the application
      /// </summary>
      public string Version
      {
         get
         {
            // A Year of 2020 with a VersionString of "1.2" gives "2020 (1.2)"; a Year of 0 or less
            // gives just "1.2".
            if (AppInformation.Year > 0) return $"{AppInformation.Year} ({AppInformation.VersionString})";
            return AppInformation.VersionString;
         }
      }

      /// <summary>
      /// the version of the abcore library
      /// </summary>
      public string AbCoreVersion => AbCoreInfo.VersionFormatted;

      /// <summary>
      /// the name to link under the version
      /// </summary>
      public string CompanyName => AppInformation.CompanyName;

      /// <summary>
      /// a text description of any update check currently in progress
      /// <remarks>empty string if none</remarks>
      /// </summary>
      public string UpdateDownloadText
      {
         get => _updateDownloadText;
         set => SetProperty(ref _updateDownloadText, value);
      }

      /// <summary>
      /// build number to show
      /// </summary>
      public string BuildNumber => AppInformation.BuildNumber;

      /// <summary>
      /// build number to show
      /// </summary>
      public Visibility BuildNumberVisibility => String.IsNullOrEmpty(BuildNumber) ? Visibility.Collapsed : Visibility.Visible;

      /// <summary>
      /// automatic update enabled
      /// </summary>
      public bool IsAutomaticUpdateEnabled
      {
         get
         {
            // If there are no settings, the getter reports false.
            return Settings?.IsAutomaticUpdateEnabled ?? false;
         }
         set
         {
            // The setter saves only when the value really changes, but it raises PropertyChanged
            // on every set, so the bound view refreshes either way.
            if (value != Settings.IsAutomaticUpdateEnabled)
            {
               Settings.IsAutomaticUpdateEnabled = value;
               SaveSettings();
            }
            InvokePropertyChanged(nameof(IsAutomaticUpdateEnabled));
         }
      }
      
      /// <summary>
      /// command to collect system information
      /// </summary>
      public ICommand CollectSystemInformationCommand
      {
         get
         {
            if (_collectSystemInformationCommand == null)
            {
               // The command is created once with a can-execute check.
               // CommandManager.InvalidateRequerySuggested in CollectSystemInformation makes WPF
               // evaluate that check again.
               _collectSystemInformationCommand = new RelayCommand(CollectSystemInformation, CanCollectSystemInformation);
            }
            return _collectSystemInformationCommand;
         }
      }

      /// <summary>
      /// command to open contact form dialog
      /// </summary>
      public ICommand ContactSupportCommand
      {
         get
         {
            // The command is created on first access and then reused.
            if (_contactSupportCommand == null) _contactSupportCommand = new RelayCommand(OpenContactWebsite);
            return _contactSupportCommand;
         }
      }

      /// <summary>
      /// command to start windows steps recorder
      /// </summary>
      public ICommand StartProblemStepsRecorderCommand
      {
         get
         {
            if (_startProblemStepsRecorderCommand == null) _startProblemStepsRecorderCommand = new RelayCommand(StartProblemStepsRecorder);
            return _startProblemStepsRecorderCommand;
         }
      }

      private void StartProblemStepsRecorder(object obj)
      {
         // Only the bare executable name is given, so Process.Start leaves finding the file to the
         // system's normal search.
         Process.Start("psr.exe");
      }
      
      private void OpenContactWebsite(object o)
      {
         // The contact URL is built from the application information and the user email, which may
         // be null.
         string url = ApplicationContactHelper.GetContactUrl(ApplicationContactHelper.Dialog.ContactForm, AppInformation, UserEmail);
         InternetHelper.OpenUrl(url);
      }

      /// <summary>
      /// property to show information about collecting system information
      /// </summary>
      public string CollectSystemInformationInfo
      {
         get { return _collectSystemInformationInfo; }
         set { SetProperty(ref _collectSystemInformationInfo, value); }
      }

      private bool CanCollectSystemInformation(object o)
      {
         return !_collectSystemInformationOngoing;
      }

      private void CollectSystemInformation(object o)
      {
         // The name is fixed, so every run writes to the same path on the desktop, and on failure
         // that same file is deleted.
         string fileName = "SystemInformation.zip";
         string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
         // The write task is started first. The status text and the busy flag are set afterwards
         // on the calling thread, before the continuation below is attached.
         var writeTask = SystemInfoHelper.WriteSysInfoToFile(path, AppInformation, Logger, AdditionalLogFiles);
         CollectSystemInformationInfo = (Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollection") as string) + " ...";
         _collectSystemInformationOngoing = true;

         writeTask.ContinueWith(task =>
         {
            // A run counts as a success only if the task did not fault and returned true. Result
            // is read only when the task did not fault, because reading it on a faulted task would
            // throw.
            if (!task.IsFaulted && task.Result)
            {
               var successText = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionSucces") as string;
               // The success text is a format string that receives the file name; a missing
               // resource clears the status text.
               if (!string.IsNullOrEmpty(successText)) CollectSystemInformationInfo = string.Format(successText, fileName);
               else CollectSystemInformationInfo = null;
            }
            else
            {
               if (task.Exception != null)
               {
                  // Each inner exception of the aggregate is logged on its own.
                  foreach (var innerException in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
                  {
                     Logger.Error("Error while exporting SystemInformation:" , innerException);
                  }
               }
               // cleanup in case of error
               try
               {
                  // The partial archive is deleted. A failure while deleting is ignored, so the
                  // error text below is still set.
                  if (File.Exists(path)) File.Delete(path);
               }
               catch (Exception) { }

               // set information about error to user
               string errorText = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionError") as string;
               if (!string.IsNullOrEmpty(errorText))
               {
                  var appFolder = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);
                  // The message points the user to the local app-data folder only if that folder
                  // holds at least one .log or .json file. Otherwise the fatal-error text is
                  // shown.
                  if (!string.IsNullOrEmpty(appFolder) && Directory.Exists(appFolder) && (Directory.GetFiles(appFolder ,"*.log").Length > 0 || Directory.GetFiles(appFolder, "*.json").Length > 0))
                     CollectSystemInformationInfo = string.Format(errorText, appFolder);
                  else CollectSystemInformationInfo = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionFatalError") as string;

               }
               else CollectSystemInformationInfo = null;
            }
            // retrieving information took some time, so keep text shown a little longer
            Task.Factory.StartNew(() =>
            {
               // The current text is recorded first; after 20 seconds it is cleared only if it has
               // not changed, so a newer message stays visible.
               var currentText = CollectSystemInformationInfo;
               // This blocks one thread-pool thread for the whole wait.
               Thread.Sleep(20000);
               if (CollectSystemInformationInfo == currentText) CollectSystemInformationInfo = null;
            });
         }).LogExceptions(Logger).ContinueWith(d =>
         {
            // This continuation has no continuation options, so it runs whatever the outcome
            // before it. It is scheduled on the synchronization context captured when the command
            // ran, which in WPF is the UI thread. It then re-enables the command.
            _collectSystemInformationOngoing = false;
            CommandManager.InvalidateRequerySuggested();
         } , TaskScheduler.FromCurrentSynchronizationContext());
      }

      /// <summary>
      /// command to open translator utility
      /// </summary>
      public ICommand OpenTranslatorCommand
      {
         get
         {
            if (_openTranslatorCommand == null)
            {
               _openTranslatorCommand = new RelayCommand(o =>
               {
                  // Nothing happens if the translator executable does not exist.
                  if (File.Exists(ApplicationPathHelper.GetTranslatorPath()))
                  {
                     string titleArg = "";
                     // Quotes in the title are escaped with a backslash. For example, the title My
                     // "App" becomes the argument -title="My \"App\"".
                     if (!String.IsNullOrEmpty(AppInformation.Title)) titleArg = " -title=\"" + AppInformation.Title.Replace("\"", "\\\"") + "\"";
                     // The translator is opened on the first target that exists, in this order:
                     // the current language file, then the language folder, then only the title
                     // argument.
                     if (!String.IsNullOrEmpty(LanguageViewModel?.CurrentLanguage.FilePath) && File.Exists(LanguageViewModel.CurrentLanguage.FilePath))
                        Process.Start(ApplicationPathHelper.GetTranslatorPath(), "\"" + LanguageViewModel.CurrentLanguage.FilePath + "\"" + titleArg);
                     else if (!String.IsNullOrEmpty(ApplicationPathHelper.GetLanguageFolderPath()) && Directory.Exists(ApplicationPathHelper.GetLanguageFolderPath()))
                     {
                        string dir = ApplicationPathHelper.GetLanguageFolderPath();
                        Process.Start(ApplicationPathHelper.GetTranslatorPath(), "\"" + dir + "\"" + titleArg);
                     }
                     else
                     {
                        Process.Start(ApplicationPathHelper.GetTranslatorPath(), titleArg);
                     }
                  }
               });
            }
            return _openTranslatorCommand;
         }
      }

      /// <summary>
      /// command to open update url
      /// </summary>
      public ICommand OpenUpdateUriCommand
      {
         get
         {
            // A new command is built on every get. Its lambda reads _manualUpdateUri only when it
            // executes, so it always opens the URI from the latest search.
            _openUpdateUriCommand = new RelayCommand(o =>
            {
               // Before any search, or after a search that found no redirect update, the URI is
               // null and nothing is opened.
               if (_manualUpdateUri != null) InternetHelper.OpenUrl(_manualUpdateUri.ToString());
            });
            return _openUpdateUriCommand;
         }
      }

      /// <summary>
      /// command to search for updates
      /// </summary>
      public ICommand SearchForUpdateCommand
      {
         get
         {
            if (_searchForUpdateCommand == null)
            {
               _searchForUpdateCommand = new RelayCommand(o =>
               {
                  // Both the check and the retrieve calls receive this constant false.
                  const bool isDebug = false;
                  // The results of the previous search are cleared first, so an old redirect link
                  // or an old availability flag is not left showing while the new check runs.
                  _manualUpdateUri = null;
                  RedirectUpdateIsAvailable = false;
                  UpdateIsAvailable = false;

                  if (_eltaNoManager == null)
                  {
                     // The manager is built once. Its endpoint uses the facade's host and token,
                     // and downloads go to the facade's download directory for this application.
                     _eltaNoManager = new EltaNoManager(Logger,
                                   new RemoteUpdateService(Logger,
                                      new RemoteUpdateEndpoint(AppInformation, Logger, EltaNoFacade.RemoteUpdateHost, EltaNoFacade.UpdateToken),
                                      EltaNoFacade.GetDownloadDirectory(AppInformation)));
                  }
                  UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.CheckingForUpdate") as string;

                  // The language's culture is used when it is available; otherwise
                  // CultureInfo.CurrentUICulture is used. No scheduler is passed, so the
                  // continuation is not bound to the UI thread.
                  _eltaNoManager.CheckForUpdateAsync(AppInformation, LanguageViewModel?.CurrentLanguage.CultureInfo ?? CultureInfo.CurrentUICulture, isDebug)
                     .ContinueWith(result =>
                     {
                        // The availability flag is set before the branch, so bindings see it even
                        // when the update must be installed manually.
                        UpdateIsAvailable = result.Result.IsUpdateAvailable;
                        if (UpdateIsAvailable)
                        {
                           UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.UpdateFound") as string;
                           // A Direct update is downloaded and installed through the manager, and
                           // progress comes back through the callback. Any other type only exposes
                           // the URI for OpenUpdateUriCommand.
                           if (result.Result.UpdateType == UpdateType.Direct)
                           {
                              _eltaNoManager.RetrieveUpdateAsync(AppInformation, LanguageViewModel?.CurrentLanguage.CultureInfo ?? CultureInfo.CurrentUICulture, isDebug,
                                 e =>
                                 {
                                    // Most intermediate states clear the text. Downloading shows
                                    // the progress, the finish states show their own messages, and
                                    // both DownloadError and any unlisted state show the error
                                    // text.
                                    switch (e.UpdateDownloadState)
                                    {
                                       case UpdateDownloadState.Idle:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.Downloading:
                                          // Both byte counts are wrapped with ByteSize.FromBytes
                                          // before string.Format inserts them, so ByteSize's own
                                          // formatting decides how they look.
                                          UpdateDownloadText = string.Format(_updateDownloadProgressText, ByteSize.FromBytes(e.DownloadProgress), ByteSize.FromBytes(e.DownloadSize));
                                          break;
                                       case UpdateDownloadState.DownloadFinish:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.DownloadError:
                                          UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.Error") as string;
                                          break;
                                       case UpdateDownloadState.MetaInfoDownloadStart:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.WaitForShutdown:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.CopyFilesStart:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.CopyFilesEnd:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.CreateShortcutStart:
                                          UpdateDownloadText = string.Empty;
                                          break;
                                       case UpdateDownloadState.FinishStart:
                                          UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.FinishingUpdate") as string;
                                          break;
                                       case UpdateDownloadState.FinishSuccess:
                                          UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.UpdateFinished") as string;
                                          break;
                                       default:
                                          UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.Error") as string;
                                          break;
                                    }
                                 });
                           }
                           else
                           {
                              // A redirect update sets RedirectUpdateIsAvailable and stores the
                              // URI that OpenUpdateUriCommand opens.
                              RedirectUpdateIsAvailable = true;
                              _manualUpdateUri = result.Result.UpdateUri;
                              UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.ManualUpdateAvailable") as string;
                           }
                        }
                        else
                        {
                           // No update was found, so the text reports that the newest version is
                           // already installed.
                           UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.AlreadyNewestVersion") as string;
                        }
                     });
               });
            }
            return _searchForUpdateCommand;
         }
      }

      /// <summary>
      /// visibility of the translation tool link
      /// </summary>
      public Visibility TranslatorLinkVisibility => File.Exists(ApplicationPathHelper.GetTranslatorPath()) ? Visibility.Visible : Visibility.Hidden;

      /// <summary>
      /// A null Settings object makes this a no-op. Only an ArgumentException is caught and logged;
      /// any other exception from Save reaches the caller, such as the IsAutomaticUpdateEnabled
      /// setter or the language-change handler.
      /// </summary>
      protected void SaveSettings()
      {
         try
         {
            Settings?.Save();
         }
         catch (ArgumentException e)
         {
            Logger?.Error(e);
         }
      }
   }
}
