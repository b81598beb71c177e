/*
 * Shows a prompt that a feature is locked, with a localized description, a donation price, an
 * image, up to five feature lines and Yes/No buttons. Inputs come in as dependency properties.
 * Change callbacks and the language hook turn those changes into PropertyChanged notifications, so
 * bindings to derived values such as ImageUriToBindIntern are re-read. Yes opens a URL and then
 * raises OnClose; No only raises OnClose. Two size handlers manage layout: one fits the text
 * column to the header within MainBorder.MaxWidth, and the other stacks the buttons when they no
 * longer fit side by side.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.Helper;
using MinoDor.Model;
using LordaNia;
using LordaNia.Model;
using System.ComponentModel;
using System.Globalization;

namespace MinoDor.View.Controls.TipScreen
{
    /// <summary>
    /// Interaction logic for TipFunctionLimitationScreen.xaml
    /// </summary>
    public partial class TipFunctionLimitationScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The change callback forwards to an ImageUriToBindIntern notification, so the
        /// fallback-resolving getter is read again.
        /// </summary>
        public static readonly DependencyProperty ImageUriProperty = DependencyProperty.Register("ImageUri", typeof(Uri), typeof(TipFunctionLimitationScreen), new PropertyMetadata( ImageUriPropertyChangedCallback));
        /// <summary>
        /// The callback switches Header between NoWrap and Wrap as soon as the value changes.
        /// </summary>
        public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register("SizeToContent", typeof(bool), typeof(TipFunctionLimitationScreen), new PropertyMetadata(SizeToContentChangedCallback));
        /// <summary>
        /// No change callback is registered; DonationText reads Price each time it is evaluated.
        /// </summary>
        public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(double), typeof(TipFunctionLimitationScreen));
        /// <summary>
        /// The callback raises "ToolTipText" and "AppInformation" notifications.
        /// </summary>
        public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register("AppInformation", typeof(AppInformation), typeof(TipFunctionLimitationScreen), new PropertyMetadata(AppInformationPropertyChanged));
        public static readonly DependencyProperty Feature1Property = DependencyProperty.Register("Feature1", typeof(string), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty Feature2Property = DependencyProperty.Register("Feature2", typeof(string), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty Feature3Property = DependencyProperty.Register("Feature3", typeof(string), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty Feature4Property = DependencyProperty.Register("Feature4", typeof(string), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty Feature5Property = DependencyProperty.Register("Feature5", typeof(string), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty SupportFeatureVisibilityProperty = DependencyProperty.Register("SupportFeatureVisibility", typeof(Visibility), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty UpdateFeatureVisibilityProperty = DependencyProperty.Register("UpdateFeatureVisibility", typeof(Visibility), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty NoAdvertisementFeatureVisibilityProperty = DependencyProperty.Register("NoAdvertisementFeatureVisibility", typeof(Visibility), typeof(TipFunctionLimitationScreen));
        public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TipFunctionLimitationScreen));

        /// <summary>
        /// Backing field for Language; the setter moves the LanguageChanged subscription along with
        /// it.
        /// </summary>
        private Language _language;

        /// <summary>
        /// Raised by Close, which both buttons call after doing their own work.
        /// </summary>
        public event EventHandler OnClose;

        public TipFunctionLimitationScreen()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        void Instance_LanguageChanged(LanguageMeta newLanguage)
        {
            // These names are re-announced because their values come from resources that can
            // differ per language.
            OnPropertyChanged("ToolTipText");
            OnPropertyChanged("ImageUriToBindIntern");
        }

        public Language Language
        {
            get
            {
                return _language;
            }
            set
            {
                // Unhooking the previous Language first stops it from calling into this control
                // after it is replaced; assigning null just removes the subscription.
                if (_language != null)
                    _language.LanguageChanged -= Instance_LanguageChanged;

                _language = value;

                if (_language != null)
                    _language.LanguageChanged += Instance_LanguageChanged;
            }
        }

        public string DescriptionText
        {
            get
            {
                // TryFindResource gives null for a missing key. The result is null when the text
                // is missing or empty, or when AppInformation is null. Otherwise {0} is filled
                // with AppName, plus a space and Year when Year is positive.
                var langDesc = TryFindResource("MinoDor.TipFunctionLimitationScreen.FunctionLocked") as string;
                if (!string.IsNullOrEmpty(langDesc) && AppInformation != null)
                {
                    var appName = AppInformation.AppName;
                    if (AppInformation.Year > 0)
                        appName += " " + AppInformation.Year;
                    return string.Format(langDesc, appName);    
                }
                return null;
            }
        }

        public string DonationText
        {
            get
            {
                var langDesc = TryFindResource("MinoDor.TipFunctionLimitationScreen.Donation") as string;
                // Price defaults to 0, so without a positive price DonationText is null.
                if (!string.IsNullOrEmpty(langDesc) && Price > 0)
                {
                    // The price first goes through GetOfferPrice for the Donation dialog. It is
                    // then formatted as currency with the de-DE culture whatever the UI culture
                    // is, so 12.5 becomes "12,50 €".
                    var d = DiscountAndUrlHelper.GetOfferPrice(DiscountAndUrlHelper.Dialog.Donation, Price);
                    langDesc = string.Format(langDesc, d.ToString("C", new CultureInfo("de-DE")));
                    return langDesc;
                }
                return null;
            }
        }

        /// <summary>
        /// Image url for the image
        /// </summary>
        public Uri ImageUri
        {
            get { return (Uri)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        private static void ImageUriPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as TipFunctionLimitationScreen;
            // Callbacks can fire for other DependencyObject types only in theory; the cast check
            // keeps this from throwing.
            if (s == null)
                return;
            s.OnPropertyChanged("ImageUriToBindIntern");
        }

        public Uri ImageUriToBindIntern
        {
            get
            {
                // An explicitly set ImageUri wins. Otherwise the localized resource is used, and
                // the result is null if that resource is missing or not a Uri.
                if (ImageUri != null)
                    return ImageUri;
                var uri = TryFindResource("MinoDor.LocalizedInformation.TipScreen.ImageUri") as Uri;
                return uri;
            }
        }

        /// <summary>
        /// The HeaderText will automatically grow, when the whole text cannot fit into the window.
        /// Otherwise it would wrap the text
        /// </summary>
        public bool SizeToContent
        {
            get { return (bool)GetValue(SizeToContentProperty); }
            set { SetValue(SizeToContentProperty, value); }
        }

        private static void SizeToContentChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Both checks guard the casts below; a non-bool NewValue leaves the wrapping
            // unchanged.
            if (dependencyObject is TipFunctionLimitationScreen && dependencyPropertyChangedEventArgs.NewValue is bool)
            {
                var tipScreen = (TipFunctionLimitationScreen) dependencyObject;
                // With NoWrap the header keeps its natural one-line width, which
                // Header_OnSizeChanged then measures to size TextColumn.
                if ((bool)dependencyPropertyChangedEventArgs.NewValue)
                    tipScreen.Header.TextWrapping = TextWrapping.NoWrap;
                else
                    tipScreen.Header.TextWrapping = TextWrapping.Wrap;
            }
        }

        public double Price
        {
            get { return (double)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        public AppInformation AppInformation
        {
            get { return (AppInformation)GetValue(AppInformationProperty); }
            set { SetValue(AppInformationProperty, value); }
        }

        private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is TipFunctionLimitationScreen)
            {
                var screen = (TipFunctionLimitationScreen) dependencyObject; 
                screen.OnPropertyChanged("ToolTipText");
                screen.OnPropertyChanged("AppInformation");
            }
        }

        public string Feature1
        {
            get { return (string)GetValue(Feature1Property); }
            set { SetValue(Feature1Property, value); }
        }

        public string Feature2
        {
            get { return (string)GetValue(Feature2Property); }
            set { SetValue(Feature2Property, value); }
        }

        public string Feature3
        {
            get { return (string)GetValue(Feature3Property); }
            set { SetValue(Feature3Property, value); }
        }

        public string Feature4
        {
            get { return (string)GetValue(Feature4Property); }
            set { SetValue(Feature4Property, value); }
        }

        public string Feature5
        {
            get { return (string)GetValue(Feature5Property); }
            set { SetValue(Feature5Property, value); }
        }

        public Visibility SupportFeatureVisibility
        {
            get { return (Visibility)GetValue(SupportFeatureVisibilityProperty); }
            set { SetValue(SupportFeatureVisibilityProperty, value); }
        }

        public Visibility UpdateFeatureVisibility
        {
            get { return (Visibility)GetValue(UpdateFeatureVisibilityProperty); }
            set { SetValue(UpdateFeatureVisibilityProperty, value); }
        }

        public Visibility NoAdvertisementFeatureVisibility
        {
            get { return (Visibility)GetValue(NoAdvertisementFeatureVisibilityProperty); }
            set { SetValue(NoAdvertisementFeatureVisibilityProperty, value); }
        }

        public string WebsiteUrl
        {
            get { return (string)GetValue(WebsiteUrlProperty); }
            set { SetValue(WebsiteUrlProperty, value); }
        }

        public static readonly DependencyProperty FunctionLimitationTelemetryKeyProperty =
            DependencyProperty.Register("FunctionLimitationTelemetryKey", typeof(string), typeof(TipFunctionLimitationScreen));

        public string FunctionLimitationTelemetryKey
        {
            get { return (string)GetValue(FunctionLimitationTelemetryKeyProperty); }
            set { SetValue(FunctionLimitationTelemetryKeyProperty, value); }
        }

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            // A non-empty WebsiteUrl takes precedence over the offer URL. If both are empty
            // nothing is opened, but the control still closes.
            if (!string.IsNullOrEmpty(WebsiteUrl))
                InternetHelper.OpenUrl(WebsiteUrl);
            else
            {
                var offerUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.DonationFunctioUpgrade);

                if(!string.IsNullOrEmpty(offerUrl))
                    InternetHelper.OpenUrl(offerUrl);
            }
            Close();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged stays null until something subscribes, so the null-conditional call
            // keeps this from throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void Header_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This only acts when SizeToContent is true; otherwise the header wraps and TextColumn
            // keeps its width.
            if (SizeToContent)
            {
                var maxWidth = MainBorder.MaxWidth;
                var restWidthMaxWidth = double.PositiveInfinity;
                // Available width is MainBorder.MaxWidth minus the image width and the horizontal
                // margins of Image, TextColumn and MainPanel. When MaxWidth is infinite, NaN or
                // not positive, the available width stays unlimited. Example: MaxWidth 600, image
                // 100 and margins totalling 40 leave 460.
                if (!double.IsPositiveInfinity(maxWidth) && !double.IsNaN(maxWidth) && maxWidth > 0)
                    restWidthMaxWidth = maxWidth - Image.ActualWidth - Image.Margin.Left - Image.Margin.Right - TextColumn.Margin.Left - TextColumn.Margin.Right - MainPanel.Margin.Left - MainPanel.Margin.Right;

                var width = Header.ActualWidth + Header.Margin.Left + Header.Margin.Right;
                // If the header needs more than the available width (500 against 460), the column
                // is capped at 460 and wrapping is turned on. This handler never turns wrapping
                // back off; only the SizeToContent callback does.
                if (!double.IsNaN(restWidthMaxWidth) && width > restWidthMaxWidth)
                {
                    width = restWidthMaxWidth;
                    Header.TextWrapping = TextWrapping.Wrap;
                }
                else if (width < ButtonsGrid.ActualWidth)
                {
                    width = ButtonsGrid.ActualWidth;
                }

                TextColumn.Width = width;
            }
        }

        private void TextColumn_OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // The same available-width calculation as in Header_OnSizeChanged, repeated here
            // because this handler runs on its own size event.
            var restWidthMaxWidth = double.PositiveInfinity;
            if (!double.IsPositiveInfinity(MainBorder.MaxWidth) && !double.IsNaN(MainBorder.MaxWidth) && MainBorder.MaxWidth > 0)
                restWidthMaxWidth = MainBorder.MaxWidth - Image.ActualWidth - Image.Margin.Left - Image.Margin.Right - TextColumn.Margin.Left - TextColumn.Margin.Right - MainPanel.Margin.Left - MainPanel.Margin.Right;

            // Space the two buttons need side by side, including all four horizontal margins.
            var width = YesButton.ActualWidth + NoButton.ActualWidth + YesButton.Margin.Left + YesButton.Margin.Right + NoButton.Margin.Left + NoButton.Margin.Right;

            // Switching happens only when the orientation actually has to change. Equal widths
            // leave the layout as it is, which keeps repeated size events from flipping it back
            // and forth.
            if (restWidthMaxWidth < width && ButtonsGrid.Orientation == Orientation.Horizontal)
            {
                ButtonsGrid.Orientation = Orientation.Vertical;

                // Each switch moves the second child to the front, so two switches restore the
                // original order. ButtonsGrid needs at least two children.
                var child = ButtonsGrid.Children[1];
                ButtonsGrid.Children.Remove(child);
                ButtonsGrid.Children.Insert(0, child);
            }
            else if (restWidthMaxWidth > width && ButtonsGrid.Orientation == Orientation.Vertical)
            {
                ButtonsGrid.Orientation = Orientation.Horizontal;

                var child = ButtonsGrid.Children[1];
                ButtonsGrid.Children.Remove(child);
                ButtonsGrid.Children.Insert(0, child);
            }
        }
    }
}
