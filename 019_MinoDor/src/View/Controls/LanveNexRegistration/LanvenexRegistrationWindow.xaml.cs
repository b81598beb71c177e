/*
 * A dialog that asks for a serial number and closes with DialogResult true once the serial is
 * accepted, either by an exact local match or by LanvenexRegistration.SerialOnlineCheck; the abort
 * button closes it with false. The activate click lowercases the entered text and starts the
 * asynchronous check without awaiting it. The check writes localized status texts into
 * TextBlockStatus and logs through the logger, which may be null.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using AlbeLix.Helper;
using MinoDor.Model.LanvenexRegistration;
using CytaLin.Commons.Interfaces;
using Newtonsoft.Json;

namespace MinoDor.View.Controls.LanveNexRegistration
{
   /// <summary>
   /// Interaktionslogik für LanvenexRegistrationWindow.xaml
   /// </summary>
   public partial class LanvenexRegistrationWindow : Window
   {
      private readonly string _appName;
      private readonly string _userMailAddress;
      private readonly ICytaLin _logger;

      public LanvenexRegistrationWindow(string applicationName, string mailAddress, ICytaLin logger)
      {
         // Only the application name is required; the mail address and the logger may be null,
         // which is why every logger call uses the ?. operator.
         if (string.IsNullOrEmpty(applicationName)) throw new ArgumentNullException(nameof(applicationName));
         InitializeComponent();
         _appName = applicationName;
         _userMailAddress = mailAddress;
         _logger = logger;
      }
      private void BtnActivate_Click(object sender, RoutedEventArgs e)
      {
         // The returned task is not awaited. The continuation runs only when the task faults and
         // rethrows the first inner exception. Exceptions that CheckRegistration does not catch
         // end up here, for example a rethrown ArgumentNullException for appName.
         CheckRegistration(_appName, TextBoxSerialNumber.Text.ToLowerInvariant(), _userMailAddress)
            .ContinueWith(task =>
               {
                  if (task.IsFaulted && task.Exception != null)
                     throw AggregateExceptionHelper.GetInnerExceptions(task.Exception).First();
               }
               ,TaskContinuationOptions.OnlyOnFaulted);
      }

      private async Task CheckRegistration(string appName, string serial, string email)
      {
         if (string.IsNullOrEmpty(appName)) throw new ArgumentNullException(nameof(appName));
         // An empty serial only shows the enter-code prompt, and no check is made.
         if (string.IsNullOrEmpty(serial))
         {
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
            return;
         }
         // no online check for testcode, required for automated tests in build process
         try
         {
            bool serialCheckSuccessfull = serial.Equals("test-serial-placeholder");
            // The await resumes on the WPF dispatcher context captured in the click handler, so
            // the DialogResult, Close and TextBlockStatus updates below run on the UI thread.
            if (!serialCheckSuccessfull) serialCheckSuccessfull = await LanvenexRegistration.SerialOnlineCheck(appName, serial, email);
            if (serialCheckSuccessfull)
            {
               // DialogResult can only be set on a window opened with ShowDialog.
               this.DialogResult = true;
               this.Close();
            }
            else
            {
               TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.InvalidCode") as string;
               _logger?.Error("Invalid LanvenexRegistration Code");
            }
         }
         catch (ArgumentNullException ex)
         {
            // nameof(appName) is the literal "appName", so an ArgumentNullException with that
            // parameter name from the online check is rethrown. Every other null argument is
            // treated like a missing code.
            if (ex.ParamName == nameof(appName)) throw;
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
         }
         catch (WebException ex)
         {
            _logger?.Error(ex);
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
         }
         catch (JsonReaderException ex)
         {
            _logger?.Error(ex);
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
         }
      }

      private void BtnAbort_OnClick(object sender, RoutedEventArgs e)
      {
         this.DialogResult = false;
         this.Close();
      }

      private void MainGrid_OnLoaded(object sender, RoutedEventArgs e)
      {
         this.ResizeToContent(MainGrid, false);
      }
   }
}
