/*
 * Exposes the available and selected languages of Language for data binding. It listens to
 * LanguageChanged to raise PropertyChanged for CurrentLanguage. Setting CurrentLanguage starts an
 * asynchronous switch and logs it if it fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using LordaNia.Model;
using CytaLin.Commons.Interfaces;

namespace LordaNia.ViewModels
{
  public class LanguageViewModel:INotifyPropertyChanged
  {
    private readonly Language _language;
    private readonly ICytaLin _logger;

    public LanguageViewModel(ICytaLin logger, Language language)
    {
      _logger = logger;
      _language = language;
      // The subscription makes bindings re-read CurrentLanguage whenever Language switches,
      // including switches started elsewhere.
      _language.LanguageChanged += ReferenceOnLanguageChanged;

      UpdateLanguages();
      UpdateCurrentLanguage();
    }

    private void ReferenceOnLanguageChanged(LanguageMeta newLanguage)
    {
      UpdateCurrentLanguage();
    }

    private void UpdateLanguages()
    {
      OnPropertyChanged(nameof(Languages));
    }

    private void UpdateCurrentLanguage()
    {
      OnPropertyChanged(nameof(CurrentLanguage));
    }

    /// <summary>
    /// Setter setzt die Sprache über den  Button
    /// </summary>
    public LanguageMeta CurrentLanguage
    {
      get { return _language?.SelectedLanguage; }

      set
      {
        // A null selection, such as a cleared combo box, is ignored.
        if (value == null) return;

        // The value is not stored. The getter keeps returning the old language until the task
        // finishes and LanguageChanged triggers a refresh; only faulted tasks are logged.
        _language?.SetLanguage(value.LanguageName).ContinueWith(result =>
        {
          if (result.Exception != null)
            _logger?.Error("Error while setting language in LanguageViewModel.", result.Exception);
        }, TaskContinuationOptions.OnlyOnFaulted);
      }
    }

    /// <summary>
    /// für die UI (Combobox)
    /// </summary>
    [XmlIgnore]
    public List<LanguageMeta> Languages => _language?.Languages;

    /// <summary>
    /// PropertyChanged Event
    /// http://stackoverflow.com/questions/1315621/implementing-inotifypropertychanged-does-a-better-way-exist
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler to a local avoids a race with an unsubscription between the null check
      // and the call.
      PropertyChangedEventHandler eh = PropertyChanged;
      if (eh == null)
        return;

      eh(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
