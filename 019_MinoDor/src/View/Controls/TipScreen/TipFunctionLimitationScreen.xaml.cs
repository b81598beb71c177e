/*
 * Shows a prompt that a function is locked, as a user control whose inner content binds to the
 * control itself. Dependency properties take the app information, price, feature texts, telemetry
 * key and target URL. DescriptionText and DonationText are computed from localized resources on
 * each read, and PropertyChanged is raised for them when AppInformation changes and when the
 * language switches. The yes button records a click, opens a URL and raises OnClose; the no button
 * only raises OnClose. Dismissing the hosting window is left to whoever handles OnClose.
 */
using AlbeLix.Helper;
using MinoDor.Helper;
using MinoDor.Model.TipScreen;
using LordaNia;
using LordaNia.Model;
using DrabeRex;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MinoDor.View.Controls.TipScreen
{
    public partial class TipFunctionLimitationScreen : INotifyPropertyChanged
    {
        /// <summary>
        /// Registered with a change callback because bindings write through SetValue and skip the
        /// CLR wrapper, so only the callback can announce the texts derived from AppInformation.
        /// </summary>
        public static readonly DependencyProperty AppInformationProperty =
          DependencyProperty.Register("AppInformation", typeof(AlbeLix.Models.AppInformation), typeof(TipFunctionLimitationScreen),
                new PropertyMetadata(AppInformationPropertyChanged));

        /// <summary>
        /// Raised by both buttons; the screen closes nothing by itself, so a host must subscribe in
        /// order to dismiss it.
        /// </summary>
        public event EventHandler OnClose;

        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(TipFunctionLimitationScreen));

        public static readonly DependencyProperty SizeToContentProperty =
    DependencyProperty.Register("SizeToContent", typeof(bool), typeof(TipFunctionLimitationScreen));

        public AlbeLix.Models.AppInformation AppInformation
        {
            get => (AlbeLix.Models.AppInformation)GetValue(AppInformationProperty);
            set => SetValue(AppInformationProperty, value);
        }

        /// <summary>
        /// Localized text whose {0} gets the product name: AppName alone, or AppName, a space and
        /// Year when Year is positive. So AppName "App" with Year 5 gives "App 5", and with Year 0
        /// gives "App". Null when the resource is missing or empty, or when no AppInformation is
        /// set.
        /// </summary>
        public string DescriptionText
        {
            get
            {
                var retVal = TryFindResource("MinoDor.TipFunctionLimitationScreen.FunctionLocked") as string;
                if (!string.IsNullOrEmpty(retVal) && AppInformation != null)
                {
                    var productName = AppInformation.AppName;
                    if (AppInformation.Year > 0)
                    {
                        productName += " " + AppInformation.Year;
                    }
                    return string.Format(retVal, productName);
                }

                return null;
            }
        }

        /// <summary>
        /// Localized text whose {0} gets the value DiscountAndUrlHelper.GetOfferPrice returns for
        /// Dialog.Donation and Price. The value is formatted as currency with the fixed de-DE
        /// culture, whatever the UI language. Null when the resource is missing or Price is zero or
        /// negative.
        /// </summary>
        public string DonationText
        {
            get
            {
                var retVal = TryFindResource("MinoDor.TipFunctionLimitationScreen.Donation") as string;
                if (!string.IsNullOrEmpty(retVal) && Price > 0)
                {
                    var price = DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, Price);
                    retVal = string.Format(retVal, price.ToString("C", new CultureInfo("de-DE")));
                    return retVal;
                }

                return null;
            }
        }

        public static readonly DependencyProperty Feature1Property =
            DependencyProperty.Register("Feature1", typeof(string), typeof(TipFunctionLimitationScreen));

        public static readonly DependencyProperty Feature2Property =
            DependencyProperty.Register("Feature2", typeof(string), typeof(TipFunctionLimitationScreen));

        public static readonly DependencyProperty Feature3Property =
            DependencyProperty.Register("Feature3", typeof(string), typeof(TipFunctionLimitationScreen));

        public static readonly DependencyProperty FunctionLimitationTelemetryKeyProperty =
            DependencyProperty.Register("FunctionLimitationTelemetryKey", typeof(string), typeof(TipFunctionLimitationScreen));

        public static readonly DependencyProperty WebsiteUrlProperty =
            DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TipFunctionLimitationScreen));

        /// <summary>
        /// Kept so the LanguageChanged handler can be detached when a new Language replaces it.
        /// </summary>
        private Language _language;

        private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var uc = dependencyObject as TipFunctionLimitationScreen;

            if (uc != null)
            {
                uc.OnPropertyChanged("DescriptionText");
                uc.OnPropertyChanged("DonationText");
                uc.OnPropertyChanged("AppInformation");
            }
        }

        public double Price
        {
            get => (double)GetValue(PriceProperty);
            set => SetValue(PriceProperty, value);
        }

        public bool SizeToContent
        {
            get => (bool)GetValue(SizeToContentProperty);
            set => SetValue(SizeToContentProperty, value);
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

        public string FunctionLimitationTelemetryKey
        {
            get => (string)GetValue(FunctionLimitationTelemetryKeyProperty);
            set => SetValue(FunctionLimitationTelemetryKeyProperty, value);
        }

        /// <summary>
        /// Moving the handler from the old instance to the new one keeps a single subscription, so
        /// a switch is not announced twice. A replaced Language also stops referencing this screen
        /// through its event. Assigning null just detaches.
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

        public string WebsiteUrl
        {
            get => (string)GetValue(WebsiteUrlProperty);
            set => SetValue(WebsiteUrlProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The inner content, not the control, gets this as DataContext, so the control keeps its
        /// inherited DataContext and property bindings set on it by the host still resolve against
        /// the host's data.
        /// </summary>
        public TipFunctionLimitationScreen()
        {
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;
        }

        /// <summary>
        /// The new language is not inspected; the notifications make bindings call the getters
        /// again, and those look the resources up afresh.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            OnPropertyChanged("DescriptionText");
            OnPropertyChanged("DonationText");
        }

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// An explicit WebsiteUrl wins; otherwise the helper builds an offer URL from
        /// AppInformation for Dialog.DonationFunctioUpgrade, and nothing opens if that is empty.
        /// The click is recorded first, and the screen closes in every case.
        /// </summary>
        private void OnYesClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tiptrial_functionlimitation_clicked", FunctionLimitationTelemetryKey, 0, null, false);

            if (!string.IsNullOrEmpty(WebsiteUrl))
            {
                InternetHelper.OpenUrl(WebsiteUrl);
            }
            else
            {
                var url = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.DonationFunctioUpgrade);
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
