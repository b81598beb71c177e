/*
 * Backs a trial-expired panel whose XAML binds to the control itself, because the constructor
 * makes the control the DataContext of its content. Callers supply the price, app information,
 * feature texts and visibilities through dependency properties. The text properties combine those
 * values with resource strings found by TryFindResource, and they get offer prices from
 * DiscountAndUrlHelper. Assigning Language subscribes to its LanguageChanged event, so
 * resource-based texts are raised again through PropertyChanged. The yes button opens a purchase
 * URL chosen from WebsiteUrl, FirstTimeDiscount and the helper, and both buttons end by raising
 * OnClose. When SizeToContent is set, size changes of the header trigger a width calculation from
 * unwrapped text measurements.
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
using JetBrains.Annotations;

namespace MinoDor.View.Controls.TrialScreen
{
	/// <summary>
	///     Interaktionslogik für TrialOverScreen.xaml
	/// </summary>
	public partial class TrialOverScreen : INotifyPropertyChanged
	{
		/// <summary>
		/// Kept so the Language setter can detach the handler from the previous instance before it
		/// attaches to the new one.
		/// </summary>
		private Language _language;

		/// <summary>
		/// When false, Header_OnSizeChanged returns at once and Width is left to normal layout.
		/// </summary>
		public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register(
			nameof(SizeToContent), typeof(bool), typeof(TrialOverScreen));

		/// <summary>
		/// Selects the special-offer URL in OnYesClick when WebsiteUrl is empty. It also selects
		/// the discounted subtitle that is measured for the width.
		/// </summary>
		public static readonly DependencyProperty FirstTimeDiscountProperty = DependencyProperty.Register(
			nameof(FirstTimeDiscount), typeof(bool), typeof(TrialOverScreen));

		/// <summary>
		/// Base price handed to DiscountAndUrlHelper.GetOfferPrice. A value of zero or below
		/// suppresses the priced texts.
		/// </summary>
		public static readonly DependencyProperty PriceProperty = DependencyProperty.Register(
			nameof(Price), typeof(double), typeof(TrialOverScreen));

		public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register(
			nameof(AppInformation), typeof(AppInformation), typeof(TrialOverScreen));

		/// <summary>
		/// When non-empty, this URL overrides every helper-built offer URL in OnYesClick.
		/// </summary>
		public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register(
			nameof(WebsiteUrl), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty Feature1Property = DependencyProperty.Register(
			nameof(Feature1), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty Feature2Property = DependencyProperty.Register(
			nameof(Feature2), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty Feature3Property = DependencyProperty.Register(
			nameof(Feature3), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty Feature4Property = DependencyProperty.Register(
			nameof(Feature4), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty Feature5Property = DependencyProperty.Register(
			nameof(Feature5), typeof(string), typeof(TrialOverScreen));

		public static readonly DependencyProperty SupportFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(SupportFeatureVisibility), typeof(Visibility), typeof(TrialOverScreen));

		public static readonly DependencyProperty UpdateFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(UpdateFeatureVisibility), typeof(Visibility), typeof(TrialOverScreen));

		public static readonly DependencyProperty NoLimitFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(NoLimitFeatureVisibility), typeof(Visibility), typeof(TrialOverScreen));

		public TrialOverScreen()
		{
			// Only the content gets this control as its DataContext, so the control's own
			// DataContext is still inherited from its parent.
			InitializeComponent();
			((FrameworkElement) Content).DataContext = this;
		}

		/// <summary>
		/// Raises change notifications so that bindings read the resource-dependent texts again.
		/// The language argument itself is not read.
		/// </summary>
		private void Instance_LanguageChanged([NotNull] [UsedImplicitly] LanguageMeta newLanguage)
		{
			OnPropertyChanged(nameof(Paragraph1Part1Text));
			OnPropertyChanged("BuyButtonText");
			OnPropertyChanged(nameof(Buy2Text));
		}

		/// <summary>
		/// Setting null detaches from the old instance and leaves no subscription. Assigning the
		/// same instance again removes and re-adds the handler, so it stays subscribed once.
		/// </summary>
		public Language Language
		{
			get => _language;

			set
			{
				if (_language != null)
					_language.LanguageChanged -= Instance_LanguageChanged;

				_language = value;

				if (_language != null)
					_language.LanguageChanged += Instance_LanguageChanged;
			}
		}

		/// <summary>
		/// Computed from the helper for the special-offer dialog on every read. No change
		/// notification is ever raised for it.
		/// </summary>
		public string Discount => DiscountAndUrlHelper.GetDiscountPercentage(DiscountAndUrlHelper.Dialog.TrialExpiredSpecialOffer);

		/// <summary>
		/// Fills the resource format string with the app name. A positive Year is appended after a
		/// space, so "App" with Year 3 becomes "App 3" as argument {0}.
		/// </summary>
		public string Paragraph1Part1Text
		{
			get
			{
				var result = TryFindResource("MinoDor.TrialOverScreen.Paragraph1Part1") as string;

				if (!string.IsNullOrEmpty(result))
				{
					if (AppInformation != null && !string.IsNullOrEmpty(AppInformation.AppName))
					{
						var name = AppInformation.AppName;
						if (AppInformation.Year > 0)
						{
							name = AppInformation.AppName + " " + AppInformation.Year;
						}

						result = string.Format(result, name);

						return result;
					}
				}

				// Reached when the format resource is missing or empty, or when no app name is
				// available. The result is null if the fallback resource is missing too.
				result = TryFindResource("MinoDor.TrialOverScreen.Paragraph1Part1Fallback") as string;

				return result;
			}
		}

		/// <summary>
		/// Returns null instead of a fallback when the resource is missing or Price is not
		/// positive, which leaves the bound text empty.
		/// </summary>
		public string Paragraph1Part3Text
		{
			get
			{
				var result = TryFindResource("MinoDor.TrialOverScreen.Paragraph1Part3") as string;

				if (!string.IsNullOrEmpty(result))
				{
					if (Price > 0)
					{
						// The special-offer dialog is passed, so the shown amount is whatever
						// GetOfferPrice derives for that offer from the base Price.
						var price = DiscountAndUrlHelper.GetOfferPrice(DiscountAndUrlHelper.Dialog.TrialExpiredSpecialOffer, Price);
						// Formats as currency in the de-DE culture whatever the UI culture is; for
						// example, 29.9 becomes "29,90 €".
						result = string.Format(result, price.ToString("C", new CultureInfo("de-DE")));

						return result;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Priced for the regular trial-expired dialog. When Price is not positive it falls back to
		/// the Buy2Fallback resource, but that fallback is only looked up when the Buy2 resource
		/// itself exists.
		/// </summary>
		public string Buy2Text
		{
			get
			{
				var result = TryFindResource("MinoDor.TrialOverScreen.Buy2") as string;

				if (!string.IsNullOrEmpty(result))
				{
					if (Price > 0)
					{
						var price = DiscountAndUrlHelper.GetOfferPrice(DiscountAndUrlHelper.Dialog.TrialExpired, Price);
						result = string.Format(result, price.ToString("C", new CultureInfo("de-DE")));

						return result;
					}

					var fallback = TryFindResource("MinoDor.TrialOverScreen.Buy2Fallback") as string;
					if (!string.IsNullOrEmpty(fallback))
						return fallback;
				}

				return null;
			}
		}

		public bool SizeToContent
		{
			get => (bool) GetValue(SizeToContentProperty);
			set => SetValue(SizeToContentProperty, value);
		}

		public bool FirstTimeDiscount
		{
			get => (bool) GetValue(FirstTimeDiscountProperty);
			set => SetValue(FirstTimeDiscountProperty, value);
		}

		public double Price
		{
			get => (double) GetValue(PriceProperty);
			set => SetValue(PriceProperty, value);
		}

		public AppInformation AppInformation
		{
			get => (AppInformation) GetValue(AppInformationProperty);
			set => SetValue(AppInformationProperty, value);
		}

		public string WebsiteUrl
		{
			get => (string) GetValue(WebsiteUrlProperty);
			set => SetValue(WebsiteUrlProperty, value);
		}

		public string Feature1
		{
			get => (string) GetValue(Feature1Property);
			set => SetValue(Feature1Property, value);
		}

		public string Feature2
		{
			get => (string) GetValue(Feature2Property);
			set => SetValue(Feature2Property, value);
		}

		public string Feature3
		{
			get => (string) GetValue(Feature3Property);
			set => SetValue(Feature3Property, value);
		}

		public string Feature4
		{
			get => (string) GetValue(Feature4Property);
			set => SetValue(Feature4Property, value);
		}

		public string Feature5
		{
			get => (string) GetValue(Feature5Property);
			set => SetValue(Feature5Property, value);
		}

		public Visibility SupportFeatureVisibility
		{
			get => (Visibility) GetValue(SupportFeatureVisibilityProperty);
			set => SetValue(SupportFeatureVisibilityProperty, value);
		}

		public Visibility UpdateFeatureVisibility
		{
			get => (Visibility) GetValue(UpdateFeatureVisibilityProperty);
			set => SetValue(UpdateFeatureVisibilityProperty, value);
		}

		public Visibility NoLimitFeatureVisibility
		{
			get => (Visibility) GetValue(NoLimitFeatureVisibilityProperty);
			set => SetValue(NoLimitFeatureVisibilityProperty, value);
		}

		/// <summary>
		/// Raised by both buttons after their action. The hosting window closes itself in response.
		/// </summary>
		public event EventHandler OnClose;

		private void Close()
		{
			OnClose?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Tries WebsiteUrl first, then the special-offer URL when FirstTimeDiscount is set, and
		/// otherwise the regular trial-expired URL. An empty helper URL opens nothing, but the
		/// screen still closes.
		/// </summary>
		private void OnYesClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(WebsiteUrl))
				System.Diagnostics.Process.Start(WebsiteUrl);
			else if (FirstTimeDiscount)
			{
				var specialOfferUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.TrialExpiredSpecialOffer);
				if (!string.IsNullOrEmpty(specialOfferUrl))
					InternetHelper.OpenUrl(specialOfferUrl);
			}
			else
			{
				var url = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.TrialExpired);

				if (!string.IsNullOrEmpty(url))
					InternetHelper.OpenUrl(url);
			}

			Close();
		}

		private void OnNoClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Sizes the control so that the title and the active subtitle each fit on one line, capped
		/// by the border's MaxWidth.
		/// </summary>
		private void Header_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!SizeToContent)
				return;

			var allowedMaxWidth = TrialScreenBorder.MaxWidth;
			var maxWidthOfText = double.NaN;

			TextBlock bottomSubtitle = SubtitleWithoutDiscount;
			if (FirstTimeDiscount)
				bottomSubtitle = SubtitleWithDiscount;

			// Wrapping is switched off only for measuring, so DesiredSize reports single-line
			// widths. The saved settings are restored before Width is set.
			var titleWrapping = Title.TextWrapping;
			var bottomSubtitleWrapping = bottomSubtitle.TextWrapping;

			Title.TextWrapping = TextWrapping.NoWrap;
			bottomSubtitle.TextWrapping = TextWrapping.NoWrap;

			// Infinite constraints let each text block report its full unwrapped width.
			Title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			bottomSubtitle.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			// Only a finite, positive MaxWidth on the border sets a text limit. Otherwise
			// maxWidthOfText stays NaN.
			if (!double.IsPositiveInfinity(allowedMaxWidth) && !double.IsNaN(allowedMaxWidth) && allowedMaxWidth > 0)
			{
				MaxWidth = allowedMaxWidth;

				// The room for text is the border maximum minus the image width and its horizontal
				// margins. For example, a maximum of 600, an image of 150 and margins of 10 and 10
				// leave 430.
				maxWidthOfText = allowedMaxWidth - ComputerImage.ActualWidth - ComputerImage.Margin.Left - ComputerImage.Margin.Right;
			}

			var titleWidth = Title.DesiredSize.Width + Title.Margin.Left + Title.Margin.Right;
			var bottomSubtitleWidth = bottomSubtitle.DesiredSize.Width + bottomSubtitle.Margin.Left + bottomSubtitle.Margin.Right;

			Title.TextWrapping = titleWrapping;
			bottomSubtitle.TextWrapping = bottomSubtitleWrapping;

			// Width is set when no limit applies, or when both texts fit within the limit.
			// Otherwise the current Width is kept.
			if (double.IsNaN(maxWidthOfText) || !double.IsNaN(maxWidthOfText)
			                                 && titleWidth < maxWidthOfText
			                                 && bottomSubtitleWidth < maxWidthOfText)
			{
				// Starts from the title plus the image, and switches to the subtitle when the
				// subtitle is wider.
				var idealWidth = titleWidth + Title.Margin.Left + Title.Margin.Right + ComputerImage.ActualWidth + ComputerImage.Margin.Left + ComputerImage.Margin.Right;
				if (titleWidth < bottomSubtitleWidth)
				{
					idealWidth = bottomSubtitleWidth + bottomSubtitle.Margin.Left + bottomSubtitle.Margin.Right + ComputerImage.ActualWidth + ComputerImage.Margin.Left + ComputerImage.Margin.Right;
				}

				// The border, header and content margins are added so that the width covers the
				// whole control.
				var borderWidth = TrialScreenBorder.BorderThickness.Left + TrialScreenBorder.BorderThickness.Right + TrialScreenBorder.Margin.Left + TrialScreenBorder.Margin.Right;
				var headerMargin = Header.Margin.Right + Header.Margin.Left;
				var contentMargin = HeaderContent.Margin.Right + HeaderContent.Margin.Left;
				var realIdealWidth = idealWidth + borderWidth + headerMargin + contentMargin;

				// Clamped to the border's MaxWidth. An infinite or NaN maximum makes the
				// comparison false, so the computed width is used.
				Width = allowedMaxWidth < realIdealWidth ? allowedMaxWidth : realIdealWidth;
			}
		}
	}
}
