using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
   /// <summary>
   /// view for language settings
   /// </summary>
   public partial class LanguageSettingsControl : UserControl
   {
      /// <summary>
      /// Loads the XAML layout; this view has no code-behind logic.
      /// </summary>
      public LanguageSettingsControl()
      {
         InitializeComponent();
      }
   }
}
