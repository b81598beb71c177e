/*
 * Hosts a TrialOverScreen in a window and passes it the discount flag, the resource-referenced
 * feature texts and the language from a TrialScreenParameter. That parameter is also the window's
 * DataContext. Once the screen has loaded, the window resizes to it, and the window closes when
 * the screen raises its close event.
 */
using MinoDor.Model.TrialScreen;
using System.Windows;
using AlbeLix.Helper;

namespace MinoDor.View.Controls.TrialScreen
{
	/// <summary>
	///     Interaktionslogik für TrialOverScreenWindow.xaml
	/// </summary>
	public partial class TrialOverScreenWindow
	{
		public TrialOverScreenWindow(TrialScreenParameter parameter, bool firstTimeDiscount)
		{
			// The window starts very large. TrialOverScreen_OnLoaded then passes the window and
			// the screen to WindowHelper.ResizeToContent.
			Width = int.MaxValue;
			Height = int.MaxValue;

			DataContext = parameter;

			InitializeComponent();

			if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
				WindowStartupLocation = WindowStartupLocation.CenterScreen;

			TrialOverScreen.FirstTimeDiscount = firstTimeDiscount;

			// SetResourceReference keeps each feature text tied to its resource key, so the text
			// follows changes to that resource. An empty or missing key leaves the property unset.
			if (!string.IsNullOrEmpty(parameter?.Feature1Key))
				TrialOverScreen.SetResourceReference(Controls.TrialScreen.TrialOverScreen.Feature1Property, parameter.Feature1Key);
			if (!string.IsNullOrEmpty(parameter?.Feature2Key))
				TrialOverScreen.SetResourceReference(Controls.TrialScreen.TrialOverScreen.Feature2Property, parameter.Feature2Key);
			if (!string.IsNullOrEmpty(parameter?.Feature3Key))
				TrialOverScreen.SetResourceReference(Controls.TrialScreen.TrialOverScreen.Feature3Property, parameter.Feature3Key);
			if (!string.IsNullOrEmpty(parameter?.Feature4Key))
				TrialOverScreen.SetResourceReference(Controls.TrialScreen.TrialOverScreen.Feature4Property, parameter.Feature4Key);
			if (!string.IsNullOrEmpty(parameter?.Feature5Key))
				TrialOverScreen.SetResourceReference(Controls.TrialScreen.TrialOverScreen.Feature5Property, parameter.Feature5Key);

			// A null parameter yields a null Language, so no language subscription is made.
			TrialOverScreen.Language = parameter?.Language;
		}

		private void TrialOverScreen_OnLoaded(object sender, RoutedEventArgs e)
		{
			WindowHelper.ResizeToContent(this, TrialOverScreen, false);
		}

		private void TrialOverScreen_OnClosed(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
