/*
 * Builds a panel that tells the user a function is limited in the trial and offers an upgrade.
 * Callers supply price, app information, website URL, five feature texts and three row
 * visibilities through dependency properties. Two computed properties build localized paragraphs
 * from resources and fill in the app name with its year, or a discounted offer price formatted as
 * euros. Yes opens the website and offer pages and then raises OnClose, while No only raises
 * OnClose. Assigning Language subscribes to its change event so Paragraph1Part1Text is
 * re-announced. When SizeToContent is on, header size changes reset the control's width to fit the
 * unwrapped title.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using MinoDor.Helper;
using MinoDor.Model.TrialScreen;
using LordaNia;
using LordaNia.Model;
using AbAnalytics;

namespace MinoDor.View.Controls.TrialScreen
{
    public partial class TrialFunctionLimitationScreen : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the Language whose LanguageChanged event is currently subscribed, so the setter
        /// can unhook it before switching.
        /// </summary>
        private Language _language;
        #region Dependency Properties

        #region SizeToContent

        /// <summary>
        /// When true, Header_OnSizeChanged resizes the control around the title. The default of
        /// false leaves the width untouched.
        /// </summary>
        public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register(
            nameof(SizeToContent),
            typeof(bool), typeof(TrialFunctionLimitationScreen));

        public bool SizeToContent
        {
            get => (bool)GetValue(SizeToContentProperty);
            set => SetValue(SizeToContentProperty, value);
        }

        #endregion

        #region Price

        /// <summary>
        /// AdvantagesParagraph passes this base price to the offer helper, but only when
        /// AppInformation.Price is above zero.
        /// </summary>
        public static readonly DependencyProperty PriceProperty = DependencyProperty.Register(
            nameof(Price),
            typeof(double), typeof(TrialFunctionLimitationScreen));

        public double Price
        {
            get => (double)GetValue(PriceProperty);
            set => SetValue(PriceProperty, value);
        }

        #endregion

        #region AppInformation

        /// <summary>
        /// Provides AppName and Year for the first paragraph, the Price gate for the advantages
        /// paragraph, and the input for the offer URL on Yes.
        /// </summary>
        public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register(
            nameof(AppInformation),
            typeof(AlbeLix.Models.AppInformation), typeof(TrialFunctionLimitationScreen));

        public AlbeLix.Models.AppInformation AppInformation
        {
            get => (AlbeLix.Models.AppInformation)GetValue(AppInformationProperty);
            set => SetValue(AppInformationProperty, value);
        }

        #endregion

        #region WebsiteUrl

        /// <summary>
        /// Opened on Yes when not empty, before the offer URL.
        /// </summary>
        public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register(
            nameof(WebsiteUrl),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string WebsiteUrl
        {
            get => (string)GetValue(WebsiteUrlProperty);
            set => SetValue(WebsiteUrlProperty, value);
        }

        #endregion
        #region Feature1

        /// <summary>
        /// The five feature texts. The hosting window sets them as resource references, so they
        /// follow resource changes instead of holding fixed strings.
        /// </summary>
        public static readonly DependencyProperty Feature1Property = DependencyProperty.Register(
            nameof(Feature1),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string Feature1
        {
            get => (string)GetValue(Feature1Property);
            set => SetValue(Feature1Property, value);
        }

        #endregion

        #region Feature2

        public static readonly DependencyProperty Feature2Property = DependencyProperty.Register(
            nameof(Feature2),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string Feature2
        {
            get => (string)GetValue(Feature2Property);
            set => SetValue(Feature2Property, value);
        }

        #endregion

        #region Feature3

        public static readonly DependencyProperty Feature3Property = DependencyProperty.Register(
            nameof(Feature3),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string Feature3
        {
            get => (string)GetValue(Feature3Property);
            set => SetValue(Feature3Property, value);
        }

        #endregion

        #region Feature4

        public static readonly DependencyProperty Feature4Property = DependencyProperty.Register(
            nameof(Feature4),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string Feature4
        {
            get => (string)GetValue(Feature4Property);
            set => SetValue(Feature4Property, value);
        }

        #endregion

        #region Feature5

        public static readonly DependencyProperty Feature5Property = DependencyProperty.Register(
            nameof(Feature5),
            typeof(string), typeof(TrialFunctionLimitationScreen));

        public string Feature5
        {
            get => (string)GetValue(Feature5Property);
            set => SetValue(Feature5Property, value);
        }

        #endregion

        #region SupportFeatureVisibility

        /// <summary>
        /// The three row visibilities have no metadata, so they default to Visible, the zero value
        /// of the enum, until set.
        /// </summary>
        public static readonly DependencyProperty SupportFeatureVisibilityProperty = DependencyProperty.Register(
            nameof(SupportFeatureVisibility),
            typeof(Visibility), typeof(TrialFunctionLimitationScreen));

        public Visibility SupportFeatureVisibility
        {
            get => (Visibility)GetValue(SupportFeatureVisibilityProperty);
            set => SetValue(SupportFeatureVisibilityProperty, value);
        }

        #endregion

        #region UpdateFeatureVisibility

        public static readonly DependencyProperty UpdateFeatureVisibilityProperty = DependencyProperty.Register(
            nameof(UpdateFeatureVisibility),
            typeof(Visibility), typeof(TrialFunctionLimitationScreen));

        public Visibility UpdateFeatureVisibility
        {
            get => (Visibility)GetValue(UpdateFeatureVisibilityProperty);
            set => SetValue(UpdateFeatureVisibilityProperty, value);
        }

        #endregion

        #region NoLimitFeatureVisibility

        public static readonly DependencyProperty NoLimitFeatureVisibilityProperty = DependencyProperty.Register(
            nameof(NoLimitFeatureVisibility),
            typeof(Visibility), typeof(TrialFunctionLimitationScreen));

        public Visibility NoLimitFeatureVisibility
        {
            get => (Visibility)GetValue(NoLimitFeatureVisibilityProperty);
            set => SetValue(NoLimitFeatureVisibilityProperty, value);
        }

        #endregion

        #endregion

        #region Control events

        /// <summary>
        /// Raised by both buttons. The hosting window answers it by closing itself.
        /// </summary>
        public event EventHandler OnClose;

        private void Close()
        {
            OnClose?.Invoke(this, new EventArgs());
        }

        #region OnYesClick

        /// <summary>
        /// Can open two pages in order: WebsiteUrl through Process.Start, then the offer URL for
        /// the TrialFunctionUpgrade dialog. Each is skipped when empty, and the screen closes
        /// afterwards in every case.
        /// </summary>
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WebsiteUrl)) Process.Start(WebsiteUrl);
            string offerUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.TrialFunctionUpgrade);
            if (!string.IsNullOrEmpty(offerUrl)) InternetHelper.OpenUrl(offerUrl);
            Close();
        }
        #endregion

        #region OnNoClick
        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #region Language

        /// <summary>
        /// The old language is unhooked before the new one is hooked, so assigning again never
        /// leaves two handlers attached. Assigning null simply detaches.
        /// </summary>
        public Language Language
        {
            get => _language;
            set
            {
                if (_language != null) _language.LanguageChanged -= Instance_LanguageChanged;
                _language = value;
                if (_language != null) _language.LanguageChanged += Instance_LanguageChanged;
            }
        }

        /// <summary>
        ///     INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only Paragraph1Part1Text is raised here, which makes bindings on it read the resource
        /// again in the new language.
        /// </summary>
        private void Instance_LanguageChanged(LanguageMeta newLanguage)
        {
            OnPropertyChanged(nameof(Paragraph1Part1Text));
        }

        #endregion

        #endregion

        #region Helper

        #region Paragraph1Part1Text

        /// <summary>
        /// Fills placeholder {0} of the resource format with the app name, adding the year when
        /// Year is above zero. For example, AppName "X" with Year 7 gives "X 7", and Year 0 gives
        /// just "X". A missing or empty format string, a null AppInformation or an empty AppName
        /// returns the fallback resource instead.
        /// </summary>
        public string Paragraph1Part1Text
        {
            get
            {
                string result = TryFindResource("MinoDor.TrialFunctionLimitationScreen.Paragraph1Part1") as string;
                if (!string.IsNullOrEmpty(result))
                {
                    if (AppInformation != null && !string.IsNullOrEmpty(AppInformation.AppName))
                    {
                        string appName = AppInformation.AppName;
                        
                        if (AppInformation.Year > 0)
                        {
                            appName = $"{AppInformation.AppName} {AppInformation.Year}";
                        }

                        // string.Format throws a FormatException if the resource contains a
                        // placeholder index above {0}.
                        result = string.Format(result, appName);
                        return result;
                    }
                }

                result = TryFindResource("MinoDor.TrialFunctionLimitationScreen.Paragraph1Part1Fallback") as string;
                return result;
            }
        }

        #endregion

        #region AdvantagesParagraph
        /// <summary>
        /// Requires a non-empty resource, a non-null AppInformation and an AppInformation.Price
        /// above zero; otherwise it returns the fallback resource.
        /// </summary>
        public string AdvantagesParagraph
        {
            get
            {
                string result = TryFindResource("MinoDor.TrialFunctionLimitationScreen.AdvantagesParagraph") as string;
                if (!string.IsNullOrEmpty(result))
                {
                    if(AppInformation != null && AppInformation.Price > 0)
                    {
                        double offerPrice = DiscountAndUrlHelper.GetOfferPrice(DiscountAndUrlHelper.Dialog.TrialFunctionUpgrade, Price);
                        // The de-DE culture fixes euro formatting whatever the UI language is, so
                        // an offer price of 19.9 becomes "19,90 €".
                        result = string.Format(result, offerPrice.ToString("C", new CultureInfo("de-DE")));
                        return result;
                    }
                }
                result = TryFindResource("MinoDor.TrialFunctionLimitationScreen.AdvantagesParagraphFallback") as string;
                return result;
            }
        }
        #endregion

        #region HeaderChange;

#region Header_SizeChanged
        /// <summary>
        /// Fits the control's width to the single-line title plus the image, margins and border,
        /// capped by the border's MaxWidth.
        /// </summary>
        private void Header_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With SizeToContent off, the width is left as it is.
            if(SizeToContent)
            {
                double maxwidth = TrialScreenBorder.MaxWidth;
                double maxTitleWidth = double.NaN;

                // Wrapping is switched off and the title is measured with unlimited space, which
                // gives its natural one-line width. The original wrapping is restored right after
                // measuring.
                TextWrapping oldTextWrapping = Title.TextWrapping;

                Title.TextWrapping = TextWrapping.NoWrap;
                Title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            
                // Only a finite, positive border MaxWidth limits the title. It is copied to this
                // control, and the title's room is what is left beside the image. For example, 600
                // minus an image of 100 with margins 10 and 10 leaves 480.
                if (!double.IsPositiveInfinity(maxwidth) && !double.IsNaN(maxwidth) && maxwidth > 0)
                {
                    MaxWidth = maxwidth;
                    maxTitleWidth = maxwidth - ComputerImage.ActualWidth - ComputerImage.Margin.Left - ComputerImage.Margin.Right;
                }

                double titelDesiredWidth = Title.DesiredSize.Width + Title.Margin.Left + Title.Margin.Right;
                Title.TextWrapping = oldTextWrapping;

                // Go Smaller
                if (double.IsNaN(maxTitleWidth) || (!double.IsNaN(maxTitleWidth) && titelDesiredWidth < maxTitleWidth))
                {
                    double nWidth = titelDesiredWidth + Title.Margin.Left + Title.Margin.Right + ComputerImage.ActualWidth + ComputerImage.Margin.Left + ComputerImage.Margin.Right;

                    double nBorderWidth = TrialScreenBorder.BorderThickness.Left + TrialScreenBorder.BorderThickness.Right + TrialScreenBorder.Margin.Left + TrialScreenBorder.Margin.Right;
                    double nHeaderWidth = Header.Margin.Right + Header.Margin.Left;
                    double nHeaderContentWidth = HeaderContent.Margin.Right + HeaderContent.Margin.Left;

                    // Example with zero margins: a title of 300 and an image of 100 give 400, and
                    // a border thickness of 1 on each side adds 2, for 402.
                    double nFinal = nWidth + nBorderWidth + nHeaderWidth + nHeaderContentWidth;

                    // The result is capped at maxwidth, so with a limit of 600 the width above
                    // becomes 402. An infinite or NaN maxwidth fails the comparison, so nFinal is
                    // used as is.
                    Width = maxwidth < nFinal ? maxwidth : nFinal;
                }
            }
        }
        #endregion


        #endregion

        #endregion

        #region Constructor

        public TrialFunctionLimitationScreen()
        {
            // Content exists only after this call. It then gets this control as its data context,
            // as in FeatureControl.
            InitializeComponent();

            ((FrameworkElement)Content).DataContext = this;
        }

        #endregion
    }
}
