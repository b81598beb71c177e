using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
   /// <summary>
   /// view for update settings
   /// </summary>
   public partial class UpdateSettingsControl : UserControl
   {
      /// <summary>
      /// Loads the XAML layout; this view has no code-behind logic.
      /// </summary>
      public UpdateSettingsControl()
      {
         InitializeComponent();
      }
   }
}
