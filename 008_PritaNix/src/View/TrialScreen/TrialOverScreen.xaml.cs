/*
 * A WPF user control for the end of a trial that binds its own XAML to itself. It builds its
 * paragraph and buy-button texts from localized resources when they are read. Resources fill in
 * when the Price, AppInformation and WebsiteUrl dependency properties are empty. When the UI
 * language changes, it re-announces the texts. The buy button opens a purchase URL and then raises
 * OnClose, and the other button only raises OnClose. TrialOverScreenWindow fills the properties
 * and closes itself when OnClose fires.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Models;
using LordaNia;

namespace PritaNix.View.TrialScreen
{
    public partial class TrialOverScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by both buttons. The hosting window subscribes to it and closes.
        /// </summary>
        public event EventHandler OnClose;

        public TrialOverScreen()
        {
            // DataContext goes on the root element inside the control, not on the control itself.
            // Bindings in the XAML then resolve against this instance, while the control keeps the
            // DataContext it inherits from its parent.
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;
            // The texts are looked up in resources at read time, so a language switch has to be
            // announced for bindings to fetch them again.
            LanguageHelper.Instance.LanguageChanged += Instance_LanguageChanged;
        }

        private void Instance_LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            // Only these two computed strings need raising; the dependency properties notify on
            // their own.
            OnPropertyChanged(nameof(BuyButtonText));
            OnPropertyChanged(nameof(Paragraph1Text));
        }

        public string Paragraph1Text
        {
            get
            {
                // The resource is a format string whose {0} is replaced by the app name and year
                // joined by a space. This branch needs AppInformation to be set.
                if (TryFindResource("PritaNix.TrialOverScreen.Paragraph1") is string paragraph1 &&
                    !string.IsNullOrEmpty(paragraph1) && AppInformation != null)
                {
                    string productName = $"{AppInformation.AppName} {AppInformation.Year}";
                    paragraph1 = String.Format(paragraph1, productName);
                    return paragraph1;
                }

                // Used when Paragraph1 is missing or empty or AppInformation is null. If the
                // fallback is also missing, the text is null.
                if (TryFindResource("PritaNix.TrialOverScreen.Paragraph1Fallback") is string paragraph1Fallback &&
                    !string.IsNullOrEmpty(paragraph1Fallback))
                {
                    return paragraph1Fallback;
                }

                return null;
            }
        }

        public string BuyButtonText
        {
            get
            {
                // Buy1 is formatted with the Price property first, then with the localized
                // PriceWithoutDiscount resource. If Buy1 is missing or neither price is available,
                // Buy2 is returned unformatted, and it may be null.
                if (TryFindResource("PritaNix.TrialOverScreen.Buy1") is string buy1 && !string.IsNullOrEmpty(buy1))
                {
                    if (!string.IsNullOrEmpty(Price))
                    {
                        return String.Format(buy1, Price);
                    }

                    if (TryFindResource("PritaNix.LocalizedInformation.TrialScreen.PriceWithoutDiscount") is string priceWithoutDiscount && !string.IsNullOrEmpty(priceWithoutDiscount))
                    {
                        return String.Format(buy1, priceWithoutDiscount);
                    }
                }

                return TryFindResource("PritaNix.TrialOverScreen.Buy2") as string;
            }
        }

        /// <summary>
        /// Set by the window from TrialScreenParameter.PriceWithoutDiscount; when it is empty,
        /// BuyButtonText uses the resource price.
        /// </summary>
        public string Price
        {
            get { return (string) GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register(nameof(Price), typeof(string), typeof(TrialOverScreen));

        public AppInformation AppInformation
        {
            get { return (AppInformation) GetValue(AppInformationProperty); }
            set { SetValue(AppInformationProperty, value); }
        }

        public static readonly DependencyProperty AppInformationProperty =
            DependencyProperty.Register(nameof(AppInformation), typeof(AppInformation), typeof(TrialOverScreen));

        /// <summary>
        /// Set from WebsiteLinkWithoutDiscount; when it is empty, OnYesClick uses the resource URL.
        /// </summary>
        public string WebsiteUrl
        {
            get { return (string) GetValue(WebsiteUrlProperty); }
            set { SetValue(WebsiteUrlProperty, value); }
        }

        public static readonly DependencyProperty WebsiteUrlProperty =
            DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TrialOverScreen));

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The URL comes from the WebsiteUrl property, or else from the localized without-discount
        /// resource. If neither is set, nothing opens. The screen closes either way.
        /// </summary>
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(WebsiteUrl))
            {
                Process.Start(WebsiteUrl);
            }
            else
            {
                if (TryFindResource("PritaNix.LocalizedInformation.TrialScreen.BuyOfferWebsiteUrlWithoutDiscount") is string
                    websiteUrl && !String.IsNullOrEmpty(websiteUrl))
                {
                    Process.Start(websiteUrl);
                }
            }

            Close();
        }

        /// <summary>
        /// Declining only raises OnClose.
        /// </summary>
        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises change notices for the computed properties, which have no dependency-property
        /// backing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
