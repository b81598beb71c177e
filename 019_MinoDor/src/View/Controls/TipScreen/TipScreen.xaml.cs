/*
 * Shows a tip prompt as a user control bound to itself, with a single computed ToolTipText that
 * combines the product name and the offer price. ToolTipText is re-announced when AppInformation
 * changes, when the control loads and when the language switches, and its getter re-reads the
 * localized resource each time. Yes records a click, opens WebsiteUrl or else the Dialog.Donation
 * offer URL, and raises OnClose; No only raises OnClose.
 */
using AlbeLix.Helper;
using MinoDor.Helper;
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
    public partial class TipScreen : INotifyPropertyChanged
    {
        public static readonly DependencyProperty SizeToContentProperty =
            DependencyProperty.Register("SizeToContent", typeof(bool), typeof(TipScreen));

        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(TipScreen));

        public static readonly DependencyProperty WebsiteUrlProperty =
            DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TipScreen));

        /// <summary>
        /// The change callback is the only path that tells bindings ToolTipText changed with the
        /// app information.
        /// </summary>
        public static readonly DependencyProperty AppInformationProperty =
           DependencyProperty.Register("AppInformation", typeof(AlbeLix.Models.AppInformation), typeof(TipScreen),
                new PropertyMetadata(AppInformationPropertyChanged));

        /// <summary>
        /// Raised by both buttons; a host must handle it to dismiss the screen.
        /// </summary>
        public event EventHandler OnClose;

        public static readonly DependencyProperty Feature1Property =
                  DependencyProperty.Register("Feature1", typeof(string), typeof(TipScreen));

        public static readonly DependencyProperty Feature2Property =
            DependencyProperty.Register("Feature2", typeof(string), typeof(TipScreen));

        public static readonly DependencyProperty Feature3Property =
            DependencyProperty.Register("Feature3", typeof(string), typeof(TipScreen));

        /// <summary>
        /// Defaults to false; no code here reads it, so it is a plain dependency property that can
        /// be set or bound from XAML.
        /// </summary>
        public static readonly DependencyProperty ShowTestimonialProperty =
         DependencyProperty.Register("ShowTestimonial", typeof(bool), typeof(TipScreen), new PropertyMetadata(false));

        private Language _language;

        public AlbeLix.Models.AppInformation AppInformation
        {
            get => (AlbeLix.Models.AppInformation)GetValue(AppInformationProperty);
            set => SetValue(AppInformationProperty, value);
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

        /// <summary>
        /// Detaching from the old Language before attaching to the new one keeps a single handler,
        /// so each switch raises ToolTipText once.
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

        public double Price
        {
            get => (double)GetValue(PriceProperty);
            set => SetValue(PriceProperty, value);
        }

        public bool ShowTestimonial
        {
            get => (bool)GetValue(ShowTestimonialProperty);
            set => SetValue(ShowTestimonialProperty, value);
        }

        public bool SizeToContent
        {
            get => (bool)GetValue(SizeToContentProperty);
            set => SetValue(SizeToContentProperty, value);
        }

        /// <summary>
        /// Localized text with {0} for the product name and {1} for the offer price from
        /// GetOfferPrice. Three conditions must all hold: a non-empty resource, an AppInformation,
        /// and a positive Price; otherwise the result is null. With AppName "App", Year 5 and an
        /// offer price of 10, the placeholders get "App 5" and "10,00 €".
        /// </summary>
        public string ToolTipText
        {
            get
            {
                var retVal = TryFindResource("MinoDor.TipScreen.BuyWebsite") as string;
                if (!string.IsNullOrEmpty(retVal) && AppInformation != null && Price > 0)
                {
                    var productName = AppInformation.AppName;
                    if (AppInformation.Year > 0)
                    {
                        productName += " " + AppInformation.Year;
                    }

                    var price = DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, Price);

                    retVal = string.Format(retVal, productName, price.ToString("C", new CultureInfo("de-DE")));
                    return retVal;
                }

                return null;
            }
        }

        public string WebsiteUrl
        {
            get => (string)GetValue(WebsiteUrlProperty);
            set => SetValue(WebsiteUrlProperty, value);
        }

        private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var uc = dependencyObject as TipScreen;

            if (uc != null)
            {
                uc.OnPropertyChanged("ToolTipText");
                uc.OnPropertyChanged("AppInformation");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Content gets this as DataContext so the control's own inherited DataContext stays free
        /// for host bindings. The Loaded handler gives ToolTipText a second chance at its resource.
        /// </summary>
        public TipScreen()
        {
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;
            Loaded += UserControlLoaded;
        }

        /// <summary>
        /// TryFindResource searches upward from this element, so a lookup made before the control
        /// sits in its window may find nothing. Raising the notification on load makes bindings
        /// read it again.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("ToolTipText");
        }

        private void LanguageChanged(LanguageMeta newLanguage)
        {
            OnPropertyChanged("ToolTipText");
        }

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// WebsiteUrl takes precedence over the helper's Dialog.Donation offer URL, and an empty
        /// offer URL opens nothing. The click is recorded before anything opens, and the screen
        /// closes either way.
        /// </summary>
        private void OnYesClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tip_clicked", false);

            if (!string.IsNullOrEmpty(WebsiteUrl))
            {
                InternetHelper.OpenUrl(WebsiteUrl);
            }
            else
            {
                var url = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.Donation);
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
