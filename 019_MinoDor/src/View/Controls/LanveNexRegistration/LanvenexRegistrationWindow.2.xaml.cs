/*
 * Modal activation dialog. Clicking activate lower-cases the typed serial and passes it to an
 * async check, together with the application name and mail address given to the constructor. The
 * check either closes the window with DialogResult true or leaves it open with a localized status
 * message. Abort closes it with DialogResult false. Failures are logged through the optional
 * logger.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;
using MessageBox = System.Windows.MessageBox;

namespace MinoDor.View.Controls.LanveNexRegistration
{
    /// <summary>
    /// Interaktionslogik für LanvenexRegistrationWindow.xaml
    /// </summary>
    public partial class LanvenexRegistrationWindow
    {
        private readonly string _appName;
        private readonly string _userMailAddress;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;

        public LanvenexRegistrationWindow(string applicationName, string mailAddress, CytaLin.Commons.Interfaces.ICytaLin logger)
        {
            // An empty name is rejected with the same exception type as null. The mail address and
            // logger are not checked and may be null, which is why every logger call uses the
            // null-conditional operator.
            if (string.IsNullOrEmpty(applicationName))
                throw new ArgumentNullException(nameof(applicationName));
            InitializeComponent();
            _appName = applicationName;
            _userMailAddress = mailAddress;
            _logger = logger;
        }

        /// <summary>
        /// button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited, so the click handler returns at once. The continuation runs
            // only if the check faults; it unwraps the AggregateException and rethrows its first
            // inner exception.
            CheckRegistration(_appName, TextBoxSerialNumber.Text.ToLowerInvariant(), _userMailAddress).
                ContinueWith((task) => { if (task.IsFaulted && task.Exception != null) { var x = AggregateExceptionHelper.GetInnerExceptions(task.Exception); throw x.First(); } },
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// checks the entered LanvenexRegistration with the server
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        private async Task CheckRegistration(string appName, string serial, string email)
        {
            // This guard sits outside the try block, so its exception faults the returned task
            // instead of becoming a status message.
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentNullException(nameof(appName));
            // Empty input shows a prompt and returns without contacting the server.
            if (string.IsNullOrEmpty(serial))
            {
                TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
                return;
            }

            // Exceptions of any type not caught below fault the returned task.
            try
            {
                var valid = serial.Equals("SERIAL-PLACEHOLDER");
                // The online check is awaited only when the literal comparison fails.
                if (!valid)
                    valid = await MinoDor.Model.LanvenexRegistration.LanvenexRegistration.SerialOnlineCheck(appName, serial, email);

                if (valid)
                {
                    // The caller reads true as a successful activation. WPF allows setting
                    // DialogResult only on a window opened with ShowDialog.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.InvalidCode") as string;
                    _logger?.Error("Invalid LanvenexRegistration Code entered");
                }
            }
            catch (ArgumentNullException ex) when (ex.ParamName == nameof(appName))
            {
                // The rethrow happens only when the parameter name is appName. Any other
                // ArgumentNullException from the check falls to the next clause and is shown as a
                // missing code.
                throw;
            }
            catch (ArgumentNullException)
            {
                TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
            }
            catch (System.Net.WebException ex)
            {
                // Network failures and unparsable responses both log the exception and show the
                // same connection-error text.
                _logger?.Error(ex);
                TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                _logger?.Error(ex);
                TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
            }
        }
        
        /// <summary>
        /// abort button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAbort_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void MainGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fits the window to the grid once the grid has been laid out.
            WindowHelper.ResizeToContent(this, this.MainGrid);
        }
    }
}
