/*
 * Drives the lite-registration flow for a host application through the shared
 * RegistrationViewModel.Instance. StartRegistration stores the caller's inputs on the model,
 * validates them and registers the program. It then finishes at once (feature not needed, already
 * activated, or e-mail already known) or waits, either for activation by polling or for the user
 * in the registration view. Every success goes through LiteRegistrationSuccess, whose one-shot
 * timer calls CloseRegistraiton; that persists state, cancels the wait in RegisterProgram and runs
 * the completion command. IsChecking is raised and lowered around each network step as a busy
 * counter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using GarmeTo.Model.DataTransferObjects;
using AlbeLix.Helper;
using AlbeLix.Models;
using PrinoTia.Model.Api;
using PrinoTia.View.Windows;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

namespace PrinoTia.ViewModel
{
    public static class RegistrationHelper
    {
        /// <summary>
        /// Set while a CheckForActivation loop runs, so only one polling loop exists at a time.
        /// </summary>
        private static bool _checkForActivation;
        /// <summary>
        /// The caller's completion command. ExecuteRegistrationCompleteCommand clears it after
        /// running, so it fires at most once per StartRegistration.
        /// </summary>
        private static ICommand RegistrationCompleteCommand { get; set; }
        /// <summary>
        /// The open dialog window, or null. ShowRegistration checks it to avoid a second window and
        /// CloseRegistraiton closes it.
        /// </summary>
        private static RegistrationWindow _registrationWindow;
        /// <summary>
        /// Cancelled by CloseRegistraiton to end the waiting loop in RegisterProgram.
        /// </summary>
        private static CancellationTokenSource _registerProgramCts;

        /// <summary>
        /// Regist the given program. 
        /// </summary>
        /// <param name="appInformation">App informations of the program.</param>
        /// <param name="cultureInfo"></param>
        /// <param name="registrationCompletedCommand"></param>
        /// <param name="showInNewWindow">True if the lite registration should be shown in a new window.</param>
        /// <returns>True if the program was successfully registered.</returns>
        public static async Task<bool> RegisterProgram(AppInformation appInformation, CultureInfo cultureInfo,ICommand registrationCompletedCommand = null, bool showInNewWindow = true)
        {
            // A fresh source for each call. Its cancellation by CloseRegistraiton is the only exit
            // of the loop below.
            _registerProgramCts = new CancellationTokenSource();
            var registrationStarted = await StartRegistration(appInformation, cultureInfo, registrationCompletedCommand, showInNewWindow);
            if (!registrationStarted)
            {
#pragma warning disable VSTHRD003 // Avoid awaiting foreign Tasks
#pragma warning disable VSTHRD100 // Avoid async void methods, Workaround...
                try
                {
                    // Waits in 5000 ms steps. Once the token is cancelled, Task.Delay throws
                    // TaskCanceledException, which is caught as the normal way out.
                    while (true)
                    {
                        await Task.Delay(5000, _registerProgramCts.Token);
                    }
                }
                catch (TaskCanceledException)
                // when registation is done
                {
                }
#pragma warning restore VSTHRD100 // Avoid async void methods
#pragma warning restore VSTHRD003 // Avoid awaiting foreign Tasks
            }

            // True after any success path, and false if the registration was closed without one.
            return RegistrationViewModel.Instance.Success;
        }

        public static async Task<bool> StartRegistration(AppInformation appInformation, CultureInfo cultureInfo, ICommand registrationCompletedCommand = null,bool showInNewWindow = true)
        {
            // The model must be filled first, because CheckModelParameter validates the values
            // stored on it rather than the arguments.
            RegistrationCompleteCommand = registrationCompletedCommand;

            RegistrationViewModel.Instance.AppInformation = appInformation;
            RegistrationViewModel.Instance.CultureInfo = cultureInfo;
            RegistrationViewModel.Instance.ShowInNewWindow = showInNewWindow;

            CheckModelParameter();

            RegistrationApi.RegisterProgram(appInformation);

            // Tracking runs without being awaited, so registration continues at once.
            DebugHelper.FireAndForget(RegistrationApi.TrackPrograms(appInformation, cultureInfo));

            // An already loaded user is kept; the stored user is only loaded when none is set.
            RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();

            // check if needs reg
            if (!LiteRegistrationApi.NeedLiteRegistration(appInformation))
            {
                RegistrationViewModel.Instance.Success = true;
                ExecuteRegistrationCompleteCommand();
                return true;
            }

            // if already regged 
            if (LiteRegistrationApi.HasLiteReg(appInformation))
            {
                RegistrationViewModel.Instance.Success = true;
                ExecuteRegistrationCompleteCommand();
                return true;
            }

            // check if user has already local email registered
            if (RegistrationApi.HasLocalEmail())
            {
                var isInNewsletter = await CheckUserInNewsletter();
                // if so check online
                if (isInNewsletter)
                {
                    return true;
                }

                // In that case polling starts instead of the view. CheckForActivation opens the
                // view itself after each answer that the app is not yet activated.
                if (RegistrationViewModel.Instance.IsWatingForActivation)
                {
                    DebugHelper.FireAndForget(CheckForActivation());
                    return false;
                }
            }

            // show
            ShowRegistration();
            // False makes RegisterProgram wait until CloseRegistraiton cancels its token.
            return false;
        }

        internal static async Task<bool> CheckUserInNewsletter()
        {
            // display online if user has already regged
            var isUserInNewsLetter = await IsUserInNewsLetter().ConfigureAwait(false);
            if (isUserInNewsLetter)
            {
                // IsUserInNewsLetter has already run LiteRegistrationSuccess on this path. Running
                // the command here notifies the caller right away instead of after the close
                // timer, and clearing it keeps the later call from CloseRegistraiton from
                // repeating this.
                RegistrationViewModel.Instance.Success = true;
                ExecuteRegistrationCompleteCommand();
                return true;
            }

            // Uses the default 14-day window of WasActivationLinkSendForProgram.
            RegistrationViewModel.Instance.IsWatingForActivation = LiteRegistrationApi.WasActivationLinkSendForProgram(RegistrationViewModel.Instance.AppInformation.AppId);

            return false;
        }

        public static async Task<bool> RegisterProgramOffline()
        {
            // IsChecking is a counter, not a flag, so overlapping operations keep the busy state
            // until the last one ends.
            RegistrationViewModel.Instance.IsChecking++;
            RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();

            // first check key 
            var isValid = LiteRegistrationApi.ValidateProgramByKey(RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.UnlockCode);

            await Task.Delay(5000);

            RegistrationViewModel.Instance.IsChecking--;

            if (!isValid)
            {
                return false;
            }

            LiteRegistrationSuccess();

            return true;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static async Task<bool> IsUserInNewsLetter()
        {
            try
            {
                // True means the e-mail is already known, which counts as a completed
                // registration.
                var mailAlreadyExists = await GarmeTo.Model.Api.LiteRegistrationApi.IsUserInNewsletter(RegistrationViewModel.Instance.User.Email, RegistrationViewModel.Instance.AppInformation, RegistrationViewModel.Instance.CultureInfo);
                if (!mailAlreadyExists)
                {
                    return false;
                }

                LiteRegistrationSuccess();

                return true;
            }
            catch (Exception)
            {
                // Any exception, not only a network error, is reported through NoInternet.
                RegistrationViewModel.Instance.NoInternet = true;
                return false;
            }
        }


        public static async Task RegisterProgramOnline()
        {
            // Each exit below lowers IsChecking again: after a failed lookup, after a known
            // e-mail, and at the end.
            RegistrationViewModel.Instance.IsChecking++;

            bool mailAlreadyExists;
#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();
                RegistrationApi.UpdateOrRegisterUser(RegistrationApi.GetUser());

                mailAlreadyExists = await GarmeTo.Model.Api.LiteRegistrationApi.IsUserInNewsletter(RegistrationViewModel.Instance.User.Email, RegistrationViewModel.Instance.AppInformation, RegistrationViewModel.Instance.CultureInfo);
            }
            catch (Exception)
            {
                RegistrationViewModel.Instance.NoInternet = true;
                RegistrationViewModel.Instance.IsChecking--;
                return;
            }
#pragma warning restore CA1031 // Do not catch general exception types
            if (mailAlreadyExists)
            {
                RegistrationViewModel.Instance.IsChecking--;
                LiteRegistrationSuccess();
                return;
            }

            // Otherwise an activation link is requested and polling starts. When all tries fail,
            // RequestActivationLink sets NoInternet itself.
            var activationLinkSend = await RequestActivationLink();
            if (activationLinkSend)
            {
                DebugHelper.FireAndForget(CheckForActivation());
            }

            RegistrationViewModel.Instance.IsChecking--;
        }

        public static void ResetActivationRequest()
        {
            // Puts the model back into the state of a fresh online registration. It clears the
            // stored link date and activation flag, so WasActivationLinkSendForProgram reports
            // false afterwards. Clearing IsWatingForActivation also ends a running
            // CheckForActivation loop on its next pass.
            RegistrationViewModel.Instance.Success = false;
            RegistrationViewModel.Instance.UseOnlineLiteReg = true;
            RegistrationViewModel.Instance.NoInternet = false;
            RegistrationViewModel.Instance.IsWatingForActivation = false;
            RegistrationViewModel.Instance.TermsAndPrivacyPolicyChecked = false;
            LiteRegistrationApi.ResetActivationLinkDateForProgram(RegistrationViewModel.Instance.AppInformation.AppId);
        }

        public static async Task ResendActivationLink()
        {
            RegistrationViewModel.Instance.IsChecking++;

            RegistrationViewModel.Instance.Success = false;
            RegistrationViewModel.Instance.NoInternet = false;
            // Success and NoInternet are cleared first, and IsWatingForActivation is set only
            // after a 500 ms pause.
            await Task.Delay(500);

            RegistrationViewModel.Instance.IsWatingForActivation = true;

            var success = await RequestActivationLink();
            if (success)
            {
                // Has no effect if a polling loop is already running, because of the
                // _checkForActivation guard.
                DebugHelper.FireAndForget(CheckForActivation());
            }

            RegistrationViewModel.Instance.IsChecking--;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static async Task<bool> RequestActivationLink(int maxTries = 3)
        {
            // Raised here even though callers have raised it too, so the counter nests. Called
            // from RegisterProgramOnline it goes from 1 to 2 and back to 1, and the caller then
            // lowers it to 0.
            RegistrationViewModel.Instance.IsChecking++;

            var program = RegistrationApi.GetProgramById(RegistrationViewModel.Instance.AppInformation.AppId);

            var counter = 0;
#pragma warning disable CA1031 // Do not catch general exception types
            // Tries up to maxTries times with no pause between tries. Only a WebException counts
            // as a failed try. With the default of 3, tries run at counter 0, 1 and 2, and a
            // maxTries of 0 or less makes no try at all.
            while (counter < maxTries)
            {
                try
                {
                    // The server's answer replaces the program's lite-registration record and is
                    // written through StoreRegistration.
                    program.LiteRegistration = await GarmeTo.Model.Api.LiteRegistrationApi.SendActivationLink(RegistrationViewModel.Instance.User, RegistrationViewModel.Instance.AppInformation,
                        RegistrationViewModel.Instance.CultureInfo, program);
                    RegistrationViewModel.Instance.IsWatingForActivation = true;
                    RegistrationViewModel.Instance.IsChecking--;
                    RegistrationApi.StoreRegistration();
                    return true;
                }
                catch (WebException)
                {
                    // ignore;
                }

                counter++;
            }
#pragma warning restore CA1031 // Do not catch general exception types


            RegistrationViewModel.Instance.NoInternet = true;
            RegistrationViewModel.Instance.IsChecking--;
            return false;
        }

        private static async Task<bool> CheckForActivation(int pollingTimeout = 2500)
        {
            // Calls from StartRegistration, RegisterProgramOnline and ResendActivationLink share
            // one loop; a second caller gets false at once.
            if (_checkForActivation)
            {
                return false;
            }

            _checkForActivation = true;

            var counter = 0;

            while (true)
            {
                try
                {
                    // The loop ends when other code clears IsWatingForActivation, such as
                    // CloseRegistraiton or ResetActivationRequest.
                    if (!RegistrationViewModel.Instance.IsWatingForActivation)
                    {
                        break;
                    }

                    var isActivated = await GarmeTo.Model.Api.LiteRegistrationApi.IsApplicationActivatedForUser(RegistrationViewModel.Instance.User.Email, RegistrationViewModel.Instance.AppInformation, RegistrationViewModel.Instance.CultureInfo);

                    if (isActivated)
                    {
                        RegistrationViewModel.Instance.IsWatingForActivation = false;
                        _checkForActivation = false;
                        LiteRegistrationSuccess();
                        break;
                    }

                    // A successful answer resets the failure count and clears NoInternet. The view
                    // is then shown, and a second window is not opened while one is open.
                    counter = 0;
                    RegistrationViewModel.Instance.NoInternet = false;
                    ShowRegistration();
                }
                catch
                {
                    // This is a post-increment, so failures at counts 0, 1 and 2 keep polling. The
                    // fourth failure in a row (count 3) sets NoInternet and gives up.
                    if (counter++ > 2)
                    {
                        RegistrationViewModel.Instance.NoInternet = true;
                        _checkForActivation = false;
                        return false;
                    }
                }

                // Polls every 2500 ms by default, after failures as well.
                await Task.Delay(pollingTimeout);
            }

            _checkForActivation = false;
            return true;
        }


        private static void ShowRegistration()
        {
            ViewHelper.ExecuteOnGuiThread(
                () =>
                {
                    // Visibility is set in both modes so an embedded view appears. The window is
                    // only created when ShowInNewWindow is true and none is open.
                    RegistrationViewModel.Instance.LiteRegistrationVisibility = Visibility.Visible;

                    if (!RegistrationViewModel.Instance.ShowInNewWindow)
                    {
                        return;
                    }

                    if (_registrationWindow != null)
                    {
                        return;
                    }


                    _registrationWindow = new RegistrationWindow
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
#pragma warning disable WPF0001 // only set is not supported
                        ShowInTaskbar = true
#pragma warning restore WPF0001
                    };


                    _registrationWindow.Activate();
                    _registrationWindow.Focus();
                    // ShowDialog blocks until the window closes, for example through
                    // CloseRegistraiton. The field is then cleared so a later call can open a new
                    // window.
                    _registrationWindow.ShowDialog();
                    _registrationWindow = null;
                }
                );
        }

        private static void LiteRegistrationSuccess()
        {
            DebugHelper.FireAndForget(RegistrationApi.TrackPrograms(RegistrationViewModel.Instance.AppInformation, RegistrationViewModel.Instance.CultureInfo));
            LiteRegistrationApi.MarkLiteRegistrationForProgram(RegistrationViewModel.Instance.AppInformation);
            RegistrationViewModel.Instance.Success = true;
            // An existing timer is reused, and it is set to fire once after 3000 ms.
            // CloseRegistraiton later detaches, disposes and clears it.
            RegistrationViewModel.Instance.CloseTimer = RegistrationViewModel.Instance.CloseTimer ?? new Timer(3000);
            RegistrationViewModel.Instance.CloseTimer.Elapsed += CloseTimerOnElapsed;
            RegistrationViewModel.Instance.CloseTimer.AutoReset = false;
            RegistrationViewModel.Instance.CloseTimer.Enabled = true;
            RegistrationViewModel.Instance.CloseTimer.Start();
        }

        private static void CloseTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so closing is moved to the GUI
            // thread.
            ViewHelper.ExecuteOnGuiThread(CloseRegistraiton);
        }

        public static void CloseRegistraiton()
        {
            // CloseCommand runs this too. The order is: release the timer, persist the
            // registration and user, then stop polling by clearing IsWatingForActivation. After
            // that it closes the window so ShowDialog returns, cancels RegisterProgram's wait, and
            // reports completion.
            if (RegistrationViewModel.Instance.CloseTimer != null)
            {
                RegistrationViewModel.Instance.CloseTimer.Elapsed -= CloseTimerOnElapsed;
                RegistrationViewModel.Instance.CloseTimer.Stop();
                RegistrationViewModel.Instance.CloseTimer.Close();
                RegistrationViewModel.Instance.CloseTimer = null;
            }


            RegistrationApi.StoreRegistration();
            RegistrationApi.UpdateOrRegisterUser(RegistrationViewModel.Instance.User);

            RegistrationViewModel.Instance.IsWatingForActivation = false;
            _registrationWindow?.Close();
            _registerProgramCts?.Cancel();

            ExecuteRegistrationCompleteCommand();
        }

        private static void ExecuteRegistrationCompleteCommand()
        {
            // Success is passed as the parameter. If CanExecute refuses, the command is kept for a
            // later call.
            if (RegistrationCompleteCommand == null || !RegistrationCompleteCommand.CanExecute(RegistrationViewModel.Instance.Success))
            {
                return;
            }

            RegistrationCompleteCommand.Execute(RegistrationViewModel.Instance.Success);
            // Cleared so the caller is notified at most once.
            RegistrationCompleteCommand = null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private static void CheckModelParameter()
        {
            // Each check throws ArgumentException for the first missing value, in this order.
            if (RegistrationViewModel.Instance == null)
            {
                throw new ArgumentException("model - is null");
            }

            if (RegistrationViewModel.Instance.CultureInfo == null)
            {
                throw new ArgumentException("CultureInfo is null");
            }


            if (RegistrationViewModel.Instance.AppInformation == null)
            {
                throw new ArgumentException("AppInformation - is null");
            }

            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.AppName))
            {
                throw new ArgumentException("AppInformation - AppName is missing");
            }

            if (RegistrationViewModel.Instance.AppInformation.Features == null)
            {
                throw new ArgumentException("Features - Name is missing");
            }
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Version))
            {
                throw new ArgumentException("AppInformation - Version is missing");
            }

            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Affiliate))
            {
                throw new ArgumentException("AppInformation - Affiliate is missing");
            }

            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.AppId))
            {
                throw new ArgumentException("AppInformation - AppId is missing");
            }

            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Title))
            {
                throw new ArgumentException("AppInformation - Title is missing");
            }

            // Without a WPF Application the resource checks are skipped.
            if (Application.Current == null)
            {
                return;
            }
            // FindResource throws for a missing key. A present key whose value is not a non-empty
            // string fails here with ArgumentException.
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.PrivacyPolicyUrl") as string))
            {
                throw new ArgumentException("PrivacyPolicyUrl Resource is missing");
            }
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.TermsUrl") as string))
            {
                throw new ArgumentException("TermsUrl Resource is missing");
            }
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.ContactUrl") as string))
            {
                throw new ArgumentException("ContactUrl Resource is missing");
            }
        }
    }
}
