/*
 * Backs a running-trial panel that binds its XAML content to itself and takes the days, price, app
 * information and feature settings through dependency properties. IntroductionText prefers
 * AdditionalText and otherwise uses an application-level resource, and its visibility follows
 * whether that text is blank. Changes to AdditionalText or to the language raise PropertyChanged
 * for these derived texts and, on a language change, for the buy text. BuyButtonText puts the
 * price into a resource string when Price is positive. The yes button opens WebsiteUrl or a
 * helper-built offer URL, and both buttons raise OnClose.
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

namespace MinoDor.View.Controls.TrialScreen
{
	/// <summary>
	///     Interaktionslogik für TrialRunningScreen.xaml
	/// </summary>
	public partial class TrialRunningScreen : INotifyPropertyChanged
	{
		/// <summary>
		/// Kept so the Language setter can unsubscribe the previous instance before it subscribes
		/// the new one.
		/// </summary>
		private Language _language;

		/// <summary>
		/// Defaults to an empty string. Its change callback refreshes the introduction text and its
		/// visibility.
		/// </summary>
		public static readonly DependencyProperty AdditionalTextProperty = DependencyProperty.Register(
			nameof(AdditionalText), typeof(string), typeof(TrialRunningScreen), new PropertyMetadata(string.Empty, additionalTextChangedCallback));

		public static readonly DependencyProperty DaysLeftProperty = DependencyProperty.Register(
			nameof(DaysLeft), typeof(int), typeof(TrialRunningScreen));

		public static readonly DependencyProperty MaxDaysProperty = DependencyProperty.Register(
			nameof(MaxDays), typeof(int), typeof(TrialRunningScreen));

		public static readonly DependencyProperty PriceProperty = DependencyProperty.Register(
			nameof(Price), typeof(double), typeof(TrialRunningScreen));

		public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register(
			nameof(AppInformation), typeof(AppInformation), typeof(TrialRunningScreen));

		public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register(
			nameof(WebsiteUrl), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty Feature1Property = DependencyProperty.Register(
			nameof(Feature1), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty Feature2Property = DependencyProperty.Register(
			nameof(Feature2), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty Feature3Property = DependencyProperty.Register(
			nameof(Feature3), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty Feature4Property = DependencyProperty.Register(
			nameof(Feature4), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty Feature5Property = DependencyProperty.Register(
			nameof(Feature5), typeof(string), typeof(TrialRunningScreen));

		public static readonly DependencyProperty SupportFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(SupportFeatureVisibility), typeof(Visibility), typeof(TrialRunningScreen));

		public static readonly DependencyProperty UpdateFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(UpdateFeatureVisibility), typeof(Visibility), typeof(TrialRunningScreen));

		public static readonly DependencyProperty NoLimitFeatureVisibilityProperty = DependencyProperty.Register(
			nameof(NoLimitFeatureVisibility), typeof(Visibility), typeof(TrialRunningScreen));

		public TrialRunningScreen()
		{
			InitializeComponent();
			((FrameworkElement) Content).DataContext = this;
		}

		/// <summary>
		/// Refreshes the texts that depend on resources. The argument is not read.
		/// </summary>
		private void Instance_LanguageChanged(LanguageMeta newLanguage)
		{
			OnPropertyChanged(nameof(BuyButtonText));
			OnPropertyChanged(nameof(IntroductionTextVisibility));
			OnPropertyChanged(nameof(IntroductionText));
		}

		/// <summary>
		/// A null value only removes the old subscription. Assigning the same instance again leaves
		/// it subscribed once.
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
		/// IntroductionText returns string.Empty rather than null, so Trim always has a string.
		/// Text made only of whitespace collapses the element.
		/// </summary>
		public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;

		public string IntroductionText
		{
			get
			{
				// The fallback is looked up at application level rather than through this
				// control's resource chain. It is read before the AdditionalText check, even when
				// it will not be used.
				var fallback = Application.Current?.TryFindResource("MinoDor.TrialRunningScreen.AdditionalText") as string;

				if (!string.IsNullOrEmpty(AdditionalText))
					return AdditionalText;

				if (!string.IsNullOrEmpty(fallback))
					return fallback;

				return string.Empty;
			}
		}

		/// <summary>
		/// With a positive Price and a Buy1 resource, the price is formatted into that resource as
		/// de-DE currency; for example, 19.99 gives "19,99 €". Otherwise the Buy2 resource is
		/// returned, which can be null.
		/// </summary>
		public string BuyButtonText
		{
			get
			{
				var result = TryFindResource("MinoDor.TrialRunningScreen.Buy1") as string;

				if (!string.IsNullOrEmpty(result) && Price > 0)
				{
					result = string.Format(result, Price.ToString("C", new CultureInfo("de-DE")));

					return string.Format(result, Price);
				}
				return TryFindResource("MinoDor.TrialRunningScreen.Buy2") as string;
			}
		}

		/// <summary>
		/// Static callback registered in the AdditionalText metadata. It forwards the change to the
		/// instance so that both derived properties raise PropertyChanged.
		/// </summary>
		private static void additionalTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as TrialRunningScreen;
			me.OnPropertyChanged(nameof(IntroductionText));
			me.OnPropertyChanged(nameof(IntroductionTextVisibility));
		}

		public string AdditionalText
		{
			get => (string) GetValue(AdditionalTextProperty);
			set => SetValue(AdditionalTextProperty, value);
		}

		public int DaysLeft
		{
			get => (int) GetValue(DaysLeftProperty);
			set => SetValue(DaysLeftProperty, value);
		}

		public int MaxDays
		{
			get => (int) GetValue(MaxDaysProperty);
			set => SetValue(MaxDaysProperty, value);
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

		/// <summary>
		/// Defaults to false.
		/// </summary>
		public static readonly DependencyProperty HasTestimonialProperty = DependencyProperty.Register(
			nameof(HasTestimonial), typeof(bool), typeof(TrialRunningScreen), new PropertyMetadata(false));

		public bool HasTestimonial
		{
			get => (bool) GetValue(HasTestimonialProperty);
			set => SetValue(HasTestimonialProperty, value);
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
		/// Raised by both buttons after their action so the host can react.
		/// </summary>
		public event EventHandler OnClose;

		private void Close()
		{
			OnClose?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// A non-empty WebsiteUrl takes precedence. Otherwise the helper URL for the within-trial
		/// dialog opens if it is non-empty, and the screen closes either way.
		/// </summary>
		private void OnYesClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(WebsiteUrl))
				InternetHelper.OpenUrl(WebsiteUrl);
			else
			{
				var url = DiscountAndUrlHelper.GetOfferUrl(AppInformation, DiscountAndUrlHelper.Dialog.TrialWithin);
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

		/// <summary>
		/// Called by the language handler and by the AdditionalText callback to refresh bindings of
		/// the computed properties.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
