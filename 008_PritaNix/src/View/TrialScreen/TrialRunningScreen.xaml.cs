/*
 * A WPF user control for a running trial, laid out like TrialOverScreen. It adds the DaysLeft,
 * MaxDays and FeatureList dependency properties and uses the with-discount price, link and
 * resources. Its XAML is bound to the instance itself. The buy text and the feature-list
 * visibility are computed and raised by hand through PropertyChanged. A language change
 * re-announces the buy text and swaps in a copy of the feature list so its items render again.
 * Both buttons raise OnClose, and TrialRunningScreenWindow closes on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Models;
using LordaNia;

namespace PritaNix.View.TrialScreen
{
    public partial class TrialRunningScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by both buttons; the hosting window subscribes to it and closes.
        /// </summary>
        public event EventHandler OnClose;

        public TrialRunningScreen()
        {
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;
            LanguageHelper.Instance.LanguageChanged += Instance_LanguageChanged;
        }

        private void Instance_LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            // Setting the same list reference again would not count as a change, so a new copy is
            // assigned instead. That fires FeatureListPropertyChangedCallback, and anything bound
            // to the list renders its items again under the new language.
            if (FeatureList != null)
            {
                FeatureList = new List<string>(FeatureList);
            }
            OnPropertyChanged(nameof(BuyButtonText));
        }

        /// <summary>
        /// Buy1 is formatted with Price, or else with the localized PriceWithDiscount resource. If
        /// Buy1 is missing or neither price exists, Buy2 is returned unformatted and may be null.
        /// </summary>
        public string BuyButtonText
        {
            get
            {
                if (TryFindResource("PritaNix.TrialRunningScreen.Buy1") is string buy1 && !string.IsNullOrEmpty(buy1))
                {
                    if (!string.IsNullOrEmpty(Price))
                    {
                        return String.Format(buy1, Price);
                    }

                    if (TryFindResource("PritaNix.LocalizedInformation.TrialScreen.PriceWithDiscount") is string priceWithDiscount && !string.IsNullOrEmpty(priceWithDiscount))
                    {
                        return String.Format(buy1, priceWithDiscount);
                    }
                }

                return TryFindResource("PritaNix.TrialRunningScreen.Buy2") as string;
            }
        }

        /// <summary>
        /// Collapsed when the list is null or empty. The callback re-raises it on each new list
        /// reference, but not when items are added to the existing list.
        /// </summary>
        public Visibility FeatureListVisibility =>
            FeatureList == null || FeatureList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        public List<string> FeatureList
        {
            get { return (List<string>) GetValue(FeatureListProperty); }
            set { SetValue(FeatureListProperty, value); }
        }

        public static readonly DependencyProperty FeatureListProperty =
            DependencyProperty.Register(nameof(FeatureList), typeof(List<string>), typeof(TrialRunningScreen), new FrameworkPropertyMetadata(FeatureListPropertyChangedCallback));

        /// <summary>
        /// A List&lt;string&gt; sends no item notices, so both FeatureList and
        /// FeatureListVisibility are raised here. This happens only when a different list instance
        /// is assigned.
        /// </summary>
        private static void FeatureListPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d as TrialRunningScreen is TrialRunningScreen trialRunningScreen)
            {
                trialRunningScreen.OnPropertyChanged(nameof(FeatureList));
            }

            if (d as TrialRunningScreen is TrialRunningScreen trialRunningScreenPart2)
            {
                trialRunningScreenPart2.OnPropertyChanged(nameof(FeatureListVisibility));
            }
        }

        /// <summary>
        /// Defaults to 0 until the window sets it from the parameter. This code-behind does not
        /// read it.
        /// </summary>
        public int DaysLeft
        {
            get { return (int) GetValue(DaysLeftProperty); }
            set { SetValue(DaysLeftProperty, value); }
        }

        public static readonly DependencyProperty DaysLeftProperty =
            DependencyProperty.Register(nameof(DaysLeft), typeof(int), typeof(TrialRunningScreen));

        /// <summary>
        /// Defaults to 0 until set from the parameter. This code-behind does not read it.
        /// </summary>
        public int MaxDays
        {
            get { return (int) GetValue(MaxDaysProperty); }
            set { SetValue(MaxDaysProperty, value); }
        }

        public static readonly DependencyProperty MaxDaysProperty =
            DependencyProperty.Register(nameof(MaxDays), typeof(int), typeof(TrialRunningScreen));

        /// <summary>
        /// Set from PriceWithDiscount; when it is empty, BuyButtonText falls back to the resource
        /// price.
        /// </summary>
        public string Price
        {
            get { return (string) GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register(nameof(Price), typeof(string), typeof(TrialRunningScreen));

        public AppInformation AppInformation
        {
            get { return (AppInformation) GetValue(AppInformationProperty); }
            set { SetValue(AppInformationProperty, value); }
        }

        public static readonly DependencyProperty AppInformationProperty =
            DependencyProperty.Register(nameof(AppInformation), typeof(AppInformation), typeof(TrialRunningScreen));

        public string WebsiteUrl
        {
            get { return (string) GetValue(WebsiteUrlProperty); }
            set { SetValue(WebsiteUrlProperty, value); }
        }

        public static readonly DependencyProperty WebsiteUrlProperty =
            DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TrialRunningScreen));

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The WebsiteUrl property comes first, then the localized with-discount URL resource. If
        /// neither exists, nothing opens. The screen closes in every case.
        /// </summary>
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(WebsiteUrl))
            {
                Process.Start(WebsiteUrl);
            }
            else
            {
                if (TryFindResource("PritaNix.LocalizedInformation.TrialScreen.BuyOfferWebsiteUrlWithDiscount") is string
                    websiteUrl && !String.IsNullOrEmpty(websiteUrl))
                {
                    Process.Start(websiteUrl);
                }
            }

            Close();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises change notices for the computed properties and for FeatureList.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
