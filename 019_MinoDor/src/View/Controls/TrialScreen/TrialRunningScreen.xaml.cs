/*
 * Shows a prompt while the trial is running, as a user control bound to itself, with dependency
 * properties for app information, day counts, feature texts, price and URL. Its one computed text,
 * IntroductionText, prefers AdditionalText and falls back to an application-level resource.
 * IntroductionTextVisibility follows that text, and both are re-announced when AdditionalText
 * changes or the language switches. Yes records a click, opens WebsiteUrl or else the
 * Dialog.TrialWithin offer URL, and raises OnClose; No only raises OnClose.
 */
using AlbeLix.Helper;
using MinoDor.Helper;
using MinoDor.Model.TrialScreen;
using LordaNia;
using LordaNia.Model;
using DrabeRex;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MinoDor.View.Controls.TrialScreen
{
    public partial class TrialRunningScreen : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to the empty string rather than null. The change callback keeps the derived
        /// introduction properties in step with it, including values pushed through a resource
        /// reference.
        /// </summary>
        public static readonly DependencyProperty AdditionalTextProperty =
           DependencyProperty.Register("AdditionalText", typeof(string), typeof(TrialRunningScreen),
               new PropertyMetadata(string.Empty, AdditionalTextChangedCallback));

        public event EventHandler OnClose;

        public static readonly DependencyProperty AppInformationProperty =
          DependencyProperty.Register("AppInformation", typeof(AlbeLix.Models.AppInformation), typeof(TrialRunningScreen));

        /// <summary>
        /// DaysLeft, MaxDays, HasTestimonial and the feature texts are not read by this
        /// code-behind; they are plain dependency properties that the host can set or bind.
        /// </summary>
        public static readonly DependencyProperty DaysLeftProperty =
            DependencyProperty.Register("DaysLeft", typeof(int), typeof(TrialRunningScreen));

        public static readonly DependencyProperty Feature1Property =
           DependencyProperty.Register("Feature1", typeof(string), typeof(TrialRunningScreen));

        public static readonly DependencyProperty Feature2Property =
           DependencyProperty.Register("Feature2", typeof(string), typeof(TrialRunningScreen));

        public static readonly DependencyProperty Feature3Property =
           DependencyProperty.Register("Feature3", typeof(string), typeof(TrialRunningScreen));

        public static readonly DependencyProperty HasTestimonialProperty =
            DependencyProperty.Register("HasTestimonial", typeof(bool), typeof(TrialRunningScreen), new PropertyMetadata(false));

        public static readonly DependencyProperty MaxDaysProperty =
            DependencyProperty.Register("MaxDays", typeof(int), typeof(TrialRunningScreen));

        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(TrialRunningScreen));

        public static readonly DependencyProperty WebsiteUrlProperty =
            DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TrialRunningScreen));

        private Language _language;

        public string AdditionalText
        {
            get => (string)GetValue(AdditionalTextProperty);
            set => SetValue(AdditionalTextProperty, value);
        }

        public AlbeLix.Models.AppInformation AppInformation
        {
            get => (AlbeLix.Models.AppInformation)GetValue(AppInformationProperty);
            set => SetValue(AppInformationProperty, value);
        }

        public int DaysLeft
        {
            get => (int)GetValue(DaysLeftProperty);
            set => SetValue(DaysLeftProperty, value);
        }

        public string Feature1
        {
            get => (string)GetValue(Feature1Property);
            set => SetValue(Feature1Property, value);
        }

        public string Feature2
        {
            get => (string)GetValue(Feature2Property);
            set => SetValue(Feature2Property, value);
        }

        public string Feature3
        {
            get => (string)GetValue(Feature3Property);
            set => SetValue(Feature3Property, value);
        }

        public bool HasTestimonial
        {
            get => (bool)GetValue(HasTestimonialProperty);
            set => SetValue(HasTestimonialProperty, value);
        }

        /// <summary>
        /// Resolution order is a non-empty AdditionalText, then the application-wide resource, then
        /// string.Empty, so the result is never null. The lookup goes through Application.Current
        /// rather than this element and yields nothing when there is no current application.
        /// </summary>
        public string IntroductionText
        {
            get
            {
                var key = Application.Current?.TryFindResource("MinoDor.TrialRunningScreen.AdditionalText") as string;
                return !string.IsNullOrEmpty(AdditionalText) ? AdditionalText : !string.IsNullOrEmpty(key) ? key : string.Empty;
            }
        }

        /// <summary>
        /// Collapsed when the text is empty or whitespace only. For example, AdditionalText "  "
        /// wins over the resource, trims to empty, and hides the text. Trim cannot fail because
        /// IntroductionText never returns null.
        /// </summary>
        public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Detaching before attaching keeps one handler per screen, so each switch raises the two
        /// introduction notifications once.
        /// </summary>
        public Language Language
        {
            get => _language;
            set
            {
                if (_language != null)
                {
                    _language.LanguageChanged -= LanguageChanged;
                }
                _language = value;
                if (_language != null)
                {
                    _language.LanguageChanged += LanguageChanged;
                }
            }
        }

        public int MaxDays
        {
            get => (int)GetValue(MaxDaysProperty);
            set => SetValue(MaxDaysProperty, value);
        }
        public double Price
        {
            get => (double)GetValue(PriceProperty);
            set => SetValue(PriceProperty, value);
        }

        public string WebsiteUrl
        {
            get => (string)GetValue(WebsiteUrlProperty);
            set => SetValue(WebsiteUrlProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the inner content binds to this control, which leaves the control's inherited
        /// DataContext for bindings the host window sets on it.
        /// </summary>
        public TrialRunningScreen()
        {
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;
        }

        /// <summary>
        /// WPF calls this after the new AdditionalText is stored, so both getters see the new value
        /// when the notifications make bindings re-read them.
        /// </summary>
        private static void AdditionalTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trialRunningScreen = d as TrialRunningScreen;
            trialRunningScreen.OnPropertyChanged("IntroductionTextVisibility");
            trialRunningScreen.OnPropertyChanged("IntroductionText");
        }

        /// <summary>
        /// After a language switch the application resource may hold a different string, so both
        /// derived values are re-announced.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            OnPropertyChanged("IntroductionTextVisibility");
            OnPropertyChanged("IntroductionText");
        }

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// WebsiteUrl wins over the helper's Dialog.TrialWithin offer URL, and an empty offer URL
        /// opens nothing. The click is recorded first, and the screen closes in every case.
        /// </summary>
        private void OnYesClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "trial_running_clicked", false);

            if (!string.IsNullOrEmpty(WebsiteUrl))
            {
                InternetHelper.OpenUrl(WebsiteUrl);
            }
            else
            {
                var url = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.TrialWithin);
                if (!string.IsNullOrEmpty(url))
                {
                    InternetHelper.OpenUrl(url);
                }
            }
            Close();
        }

        private void OnNoClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
