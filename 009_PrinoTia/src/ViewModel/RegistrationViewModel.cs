/*
 * Holds the state of the registration flow in one shared Instance that RegistrationHelper writes
 * and the views read. Each property setter stores the value and raises a change notification
 * through OnPropertyChanged only when the value differs, so repeated assignments do not refresh
 * bindings. Several flow flags have internal setters, so outside this assembly they can only be
 * read.
 */
using System.Globalization;
using System.Timers;
using System.Windows;
using GarmeTo.Model.DataTransferObjects;
using AlbeLix.ViewModels;
using User = GarmeTo.Model.DataTransferObjects.User;

namespace PrinoTia.ViewModel
{
    public class RegistrationViewModel : NotifyingValueObject
    {
        /// <summary>
        /// The private constructor makes this the only instance. Its state lasts for the whole
        /// process and is shared by every registration run.
        /// </summary>
        public static readonly RegistrationViewModel Instance = new RegistrationViewModel();

        private int _isChecking;
        private bool _isWatingForActivation;
        private User _user;
        private bool _useOnlineLiteReg;
        private bool _termsAndPrivacyPolicyChecked;
        private bool _noInternet;
        private int _daysSinceActivationLinkWasSent;
        private bool _success;
        private Visibility _liteRegistrationVisibility;
        private CultureInfo _cultureInfo;
        private string _unlockCode;
        private bool _showInNewWindow;

        /// <summary>
        /// These two are plain auto-properties, so changing CloseTimer or AppInformation raises no
        /// notification.
        /// </summary>
        public Timer CloseTimer { get; set; }

        public AlbeLix.Models.AppInformation AppInformation { get; set; }

        private RegistrationViewModel()
        {
            // Starts in online mode with no connection error and DaysSinceActivationLinkWasSent at
            // -1. The registration view stays hidden until ShowRegistration makes it visible.
            UseOnlineLiteReg = true;
            NoInternet = false;
            DaysSinceActivationLinkWasSent = -1;
            LiteRegistrationVisibility = Visibility.Hidden;
        }

        public bool UseOnlineLiteReg
        {
            get => _useOnlineLiteReg;
            internal set
            {
                if (value.Equals(_useOnlineLiteReg))
                {
                    return;
                }

                _useOnlineLiteReg = value;
                OnPropertyChanged();
            }
        }

        public User User
        {
            get => _user;
            set
            {
                // Uses the User type's Equals; without an override that is reference equality.
                if (Equals(value, _user))
                {
                    return;
                }

                _user = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A count of running checks rather than a flag. RegistrationHelper increments it before
        /// each network step and decrements it after, so nested steps keep it above 0 until all
        /// finish.
        /// </summary>
        public int IsChecking
        {
            get => _isChecking;
            internal set
            {
                if (value.Equals(_isChecking))
                {
                    return;
                }

                _isChecking = value;
                OnPropertyChanged();
            }
        }

        public bool IsWatingForActivation
        {
            get => _isWatingForActivation;
            internal set
            {
                if (value.Equals(_isWatingForActivation))
                {
                    return;
                }

                _isWatingForActivation = value;
                OnPropertyChanged();
            }
        }

        public bool TermsAndPrivacyPolicyChecked
        {
            get => _termsAndPrivacyPolicyChecked;
            set
            {
                if (value.Equals(_termsAndPrivacyPolicyChecked))
                {
                    return;
                }

                _termsAndPrivacyPolicyChecked = value;
                OnPropertyChanged();
            }
        }


        public bool NoInternet
        {
            get => _noInternet;
            set
            {
                if (value.Equals(_noInternet))
                {
                    return;
                }

                _noInternet = value;
                OnPropertyChanged();
            }
        }

        public int DaysSinceActivationLinkWasSent
        {
            get => _daysSinceActivationLinkWasSent;
            internal set
            {
                if (value.Equals(_daysSinceActivationLinkWasSent))
                {
                    return;
                }

                _daysSinceActivationLinkWasSent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set on every success path in RegistrationHelper. StateConverter shows the success view
        /// whenever it is true, ahead of all other flags.
        /// </summary>
        public bool Success
        {
            get => _success;
            internal set
            {
                if (value.Equals(_success))
                {
                    return;
                }

                _success = value;
                OnPropertyChanged();
            }
        }

        public bool ShowInNewWindow
        {
            get => _showInNewWindow;
            set
            {
                if (value == _showInNewWindow)
                {
                    return;
                }

                _showInNewWindow = value;
                OnPropertyChanged();
            }
        }

        public CultureInfo CultureInfo
        {
            get => _cultureInfo;
            set
            {
                // Compared by reference, so a different but equal CultureInfo object still raises
                // a notification.
                if (ReferenceEquals(value, _cultureInfo))
                {
                    return;
                }

                _cultureInfo = value;
                OnPropertyChanged();
            }
        }

        public string UnlockCode
        {
            get => _unlockCode;
            set
            {
                // String == compares by value, so assigning the same text again is ignored.
                if (value == _unlockCode)
                {
                    return;
                }

                _unlockCode = value;
                OnPropertyChanged();
            }
        }

        public Visibility LiteRegistrationVisibility
        {
            get => _liteRegistrationVisibility;
            set
            {
                if (value == _liteRegistrationVisibility)
                {
                    return;
                }

                _liteRegistrationVisibility = value;
                OnPropertyChanged();
            }
        }
    }
}
