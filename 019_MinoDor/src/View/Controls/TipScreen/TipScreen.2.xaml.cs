/*
 * Tip control offering a paid or donation option through an image, a header, up to five feature
 * texts and yes/no buttons. Either button raises OnClose so the hosting window can close. The
 * inner content is bound to the control itself. INotifyPropertyChanged refreshes the computed
 * ToolTipText and image URI, since no dependency property covers them. The attached Language
 * object and changes to ImageUri and AppInformation trigger those notifications. Two size handlers
 * keep the text column and the button layout within MainBorder.MaxWidth.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.Helper;
using LordaNia;
using LordaNia.Model;

namespace MinoDor.View.Controls.TipScreen
{
	/// <summary>
	/// Interaction logic for TipScreen.xaml
	/// </summary>
    public partial class TipScreen : INotifyPropertyChanged
    {
        private Language _language;

        public TipScreen()
		{
			// After loading the XAML, only the root content binds to this control. The TipScreen
			// element itself keeps the DataContext inherited from its host. The root content must
			// be a FrameworkElement.
			InitializeComponent();
			((FrameworkElement)Content).DataContext = this;
		}

        /// <summary>
        /// Both computed properties read localized resources, so a language switch must re-raise
        /// them for bindings to fetch the new values.
        /// </summary>
        private void Instance_LanguageChanged(LanguageMeta newLanguage)
        {
            this.OnPropertyChanged(nameof(ToolTipText));
            this.OnPropertyChanged(nameof(this.ImageUriToBindIntern));
        }

        public Language Language
        {
            get => _language;
            // Unhooks the previous language before hooking the new one, so each control holds at
            // most one subscription. Setting null leaves it unsubscribed.
            set
            {
                if (this._language != null)
                    this._language.LanguageChanged -= Instance_LanguageChanged;
                this._language = value;
                if (this._language != null)
                    this._language.LanguageChanged += Instance_LanguageChanged;
            }
        }

        /// <summary>
        /// Returns null unless the BuyWebsite resource is non-empty, AppInformation is set and
        /// Price is above zero. Placeholder {0} gets the app name, plus the year when the year is
        /// positive. Placeholder {1} gets the donation offer price as German-formatted currency.
        /// For example, app name A, year 2021 and an offer price of 9.5 give A 2021 and 9,50 €.
        /// </summary>
        public string ToolTipText
		{
			get
			{
				var text = TryFindResource("MinoDor.TipScreen.BuyWebsite") as string;
				if (!string.IsNullOrEmpty(text) && AppInformation != null && Price > 0)
				{
					var link = AppInformation.AppName;
					if (AppInformation.Year > 0)
						link = link + " " + AppInformation.Year;
					double offerPrice = DiscountAndUrlHelper.GetOfferPrice(DiscountAndUrlHelper.Dialog.Donation, Price);
					text = string.Format(text, link, offerPrice.ToString("C", new CultureInfo("de-DE")));
					return text;
				}

				return null;
			}
		}

		/// <summary>
		/// A change to ImageUri re-raises ImageUriToBindIntern so bindings on the computed property
		/// refresh.
		/// </summary>
		public static readonly DependencyProperty ImageUriProperty = DependencyProperty.Register(
			nameof(ImageUri), typeof(Uri), typeof(TipScreen), new PropertyMetadata(ImageUriPropertyChangedCallback));

		public Uri ImageUri
		{
			get => (Uri)GetValue(ImageUriProperty);
            set => SetValue(ImageUriProperty, value);
        }

        private static void ImageUriPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TipScreen tipScreen)) return;
            tipScreen.OnPropertyChanged(nameof(tipScreen.ImageUriToBindIntern));
        }

        /// <summary>
        /// Falls back to the localized image resource when ImageUri is unset. The result is null
        /// when that resource is missing or not a Uri.
        /// </summary>
        public Uri ImageUriToBindIntern
        {
            get
			{
				if (ImageUri != null)
					return ImageUri;
				var uri = TryFindResource("MinoDor.LocalizedInformation.TipScreen.ImageUri") as Uri;
                return uri;
			}
		}

		/// <summary>
		/// True stops the header from wrapping so it reports its natural width;
		/// Header_OnSizeChanged then re-enables wrapping if that width exceeds the maximum. False
		/// restores wrapping. The callback runs only on a change of value.
		/// </summary>
		public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register(
			nameof(SizeToContent), typeof(bool), typeof(TipScreen), new PropertyMetadata(SizeToContentChangedCallback));

		public bool SizeToContent
		{
			get => (bool)GetValue(SizeToContentProperty);
            set => SetValue(SizeToContentProperty, value);
		}

        private static void SizeToContentChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			if (dependencyObject is TipScreen &&
			    dependencyPropertyChangedEventArgs.NewValue is bool)
			{
				var tipScreen = (TipScreen)dependencyObject;
				if ((bool)dependencyPropertyChangedEventArgs.NewValue)
					tipScreen.Header.TextWrapping = TextWrapping.NoWrap;
				else
					tipScreen.Header.TextWrapping = TextWrapping.Wrap;
			}
		}

		/// <summary>
		/// Price has no change callback, so a new price reaches ToolTipText only after the next
		/// AppInformation or language change.
		/// </summary>
		public static readonly DependencyProperty PriceProperty = DependencyProperty.Register(
			nameof(Price), typeof(double), typeof(TipScreen));

		public double Price
		{
			get => (double)GetValue(PriceProperty);
			set => SetValue(PriceProperty, value);
		}

		public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register(
			nameof(AppInformation), typeof(AppInformation), typeof(TipScreen), new PropertyMetadata(AppInformationPropertyChanged));

		public AppInformation AppInformation
		{
			get => (AppInformation)GetValue(AppInformationProperty);
			set => SetValue(AppInformationProperty, value);
		}

		private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Raises the tooltip as well as AppInformation itself, because the tooltip text uses
			// the app name and year.
			if (dependencyObject is TipScreen)
			{
				var tipScreen = (TipScreen)dependencyObject;
				tipScreen.OnPropertyChanged(nameof(ToolTipText));
				tipScreen.OnPropertyChanged(nameof(AppInformation));
			}
		}

		/// <summary>
		/// The five feature texts have no callbacks; the hosting windows fill them through resource
		/// references.
		/// </summary>
		public static readonly DependencyProperty Feature1Property = DependencyProperty.Register(
			nameof(Feature1), typeof(string), typeof(TipScreen));

		public string Feature1
		{
			get => (string)GetValue(Feature1Property);
			set => SetValue(Feature1Property, value);
		}

		public static readonly DependencyProperty Feature2Property = DependencyProperty.Register(
			nameof(Feature2), typeof(string), typeof(TipScreen));

		public string Feature2
		{
			get => (string)GetValue(Feature2Property);
			set => SetValue(Feature2Property, value);
		}

		public static readonly DependencyProperty Feature3Property = DependencyProperty.Register(
			nameof(Feature3), typeof(string), typeof(TipScreen));

		public string Feature3
		{
			get => (string)GetValue(Feature3Property);
			set => SetValue(Feature3Property, value);
		}

		public static readonly DependencyProperty Feature4Property = DependencyProperty.Register(
			nameof(Feature4), typeof(string), typeof(TipScreen));

		public string Feature4
		{
			get => (string)GetValue(Feature4Property);
			set => SetValue(Feature4Property, value);
		}

		public static readonly DependencyProperty Feature5Property = DependencyProperty.Register(
			nameof(Feature5), typeof(string), typeof(TipScreen));

		public string Feature5
		{
			get => (string)GetValue(Feature5Property);
			set => SetValue(Feature5Property, value);
		}

		/// <summary>
		/// The visibility properties have no explicit default, so they start as Visible, the enum's
		/// zero value.
		/// </summary>
		public static readonly DependencyProperty SupportFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(SupportFeatureVisibility), typeof(Visibility), typeof(TipScreen));

		public Visibility SupportFeatureVisibility
		{
			get => (Visibility)GetValue(SupportFeatureVisibilityProperty);
			set => SetValue(SupportFeatureVisibilityProperty, value);
		}

		public static readonly DependencyProperty UpdateFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(UpdateFeatureVisibility), typeof(Visibility), typeof(TipScreen));

		public Visibility UpdateFeatureVisibility
		{
			get => (Visibility)GetValue(UpdateFeatureVisibilityProperty);
			set => SetValue(UpdateFeatureVisibilityProperty, value);
		}

		public static readonly DependencyProperty NoAdvertisementFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(NoAdvertisementFeatureVisibility), typeof(Visibility), typeof(TipScreen));

		public Visibility NoAdvertisementFeatureVisibility
		{
			get => (Visibility)GetValue(NoAdvertisementFeatureVisibilityProperty);
			set => SetValue(NoAdvertisementFeatureVisibilityProperty, value);
		}

		/// <summary>
		/// When non-empty, the yes button opens this address instead of the computed offer link.
		/// </summary>
		public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register(
			nameof(WebsiteUrl), typeof(string), typeof(TipScreen));

		public string WebsiteUrl
		{
			get => (string)GetValue(WebsiteUrlProperty);
			set => SetValue(WebsiteUrlProperty, value);
		}

		public static readonly DependencyProperty ShowTestimonialProperty = DependencyProperty.Register(
			nameof(ShowTestimonial), typeof(bool), typeof(TipScreen), new PropertyMetadata(false));

		public bool ShowTestimonial
		{
			get => (bool)GetValue(ShowTestimonialProperty);
			set => SetValue(ShowTestimonialProperty, value);
		}

        /// <summary>
        /// The control cannot close its window, so hosts subscribe to this event and close
        /// themselves.
        /// </summary>
        public event EventHandler OnClose;

        private void Close()
		{
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// If neither WebsiteUrl nor an offer link is available, nothing is opened, but OnClose is
        /// still raised.
        /// </summary>
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WebsiteUrl))
            {
                InternetHelper.OpenUrl(WebsiteUrl);
            }
            else
            {
                var link = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.Donation);
                if (!string.IsNullOrEmpty(link))
                {
                    InternetHelper.OpenUrl(link);
                }
            }
            Close();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Acts only when SizeToContent is true. The column width starts as the header width plus
		/// its margins. It is clamped to what MainBorder.MaxWidth leaves after the image,
		/// text-column and panel margins, or raised to the buttons' width. An unlimited, NaN or
		/// non-positive MaxWidth means no clamp.
		/// </summary>
		private void Header_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (SizeToContent)
			{
				var maximumWidth = this.MainBorder.MaxWidth;
				var maximumTextWidth = double.PositiveInfinity;
				// For example, MaxWidth 600, an image 200 wide with margins 10 and 10, text-column
				// margins 5 and 5 and panel margins 10 and 10 leave 350. A 400-wide header is cut
				// to 350 and wrapped; a 150-wide header beside 220-wide buttons gives 220.
				if (!double.IsPositiveInfinity(maximumWidth) && !double.IsNaN(maximumWidth) && maximumWidth > 0)
				{
					maximumTextWidth = maximumWidth - this.Image.ActualWidth - this.Image.Margin.Left - this.Image.Margin.Right
					                    - this.TextColumn.Margin.Left - this.TextColumn.Margin.Right
					                    - this.MainPanel.Margin.Left - this.MainPanel.Margin.Right;
				}

				var textWidth = this.Header.ActualWidth + this.Header.Margin.Left + this.Header.Margin.Right;
				if (!double.IsNaN(maximumTextWidth) && textWidth > maximumTextWidth)
				{
					textWidth = maximumTextWidth;
					this.Header.TextWrapping = TextWrapping.Wrap;
				}
				else if (textWidth < this.ButtonsGrid.ActualWidth)
				{
					textWidth = this.ButtonsGrid.ActualWidth;
				}
				// The computed width is written even when neither the clamp nor the button minimum
				// applied.
				this.TextColumn.Width = textWidth;
			}
		}

		/// <summary>
		/// Switches the button panel between horizontal and vertical, depending on whether both
		/// buttons and their margins fit the maximum text width, which is computed as in
		/// Header_OnSizeChanged. For example, a maximum of 150 against two 90-wide buttons with
		/// four margins of 5 (200 in all) stacks them vertically.
		/// </summary>
		private void TextColumn_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			var maximumTextWidth = double.PositiveInfinity;
			if (!double.IsPositiveInfinity(this.MainBorder.MaxWidth) && !double.IsNaN(this.MainBorder.MaxWidth) && this.MainBorder.MaxWidth > 0)
			{
				maximumTextWidth = this.MainBorder.MaxWidth - this.Image.ActualWidth - this.Image.Margin.Left - this.Image.Margin.Right
				                    - this.TextColumn.Margin.Left - this.TextColumn.Margin.Right
				                    - this.MainPanel.Margin.Left - this.MainPanel.Margin.Right;
			}

			var requiredMinimumWidthForButtons = this.YesButton.ActualWidth + this.NoButton.ActualWidth
			                                      + this.YesButton.Margin.Left + this.YesButton.Margin.Right
			                                      + this.NoButton.Margin.Left + this.NoButton.Margin.Right;

			// Strict comparisons leave the orientation unchanged when both widths are exactly
			// equal.
			if (maximumTextWidth < requiredMinimumWidthForButtons && this.ButtonsGrid.Orientation == Orientation.Horizontal)
			{
				this.ButtonsGrid.Orientation = Orientation.Vertical;
				// Moving the second child to the front swaps the two buttons on each switch, so
				// two switches restore the original order. The panel must hold at least two
				// children.
				var uie = this.ButtonsGrid.Children[1];
				this.ButtonsGrid.Children.Remove(uie);
				this.ButtonsGrid.Children.Insert(0, uie);
			}
			else if (maximumTextWidth > requiredMinimumWidthForButtons && this.ButtonsGrid.Orientation == Orientation.Vertical)
			{
				this.ButtonsGrid.Orientation = Orientation.Horizontal;
				var uie = this.ButtonsGrid.Children[1];
				this.ButtonsGrid.Children.Remove(uie);
				this.ButtonsGrid.Children.Insert(0, uie);
			}
		}
	}
}
