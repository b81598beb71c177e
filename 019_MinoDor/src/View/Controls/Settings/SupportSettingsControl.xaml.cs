using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
   /// <summary>
   /// view for support settings
   /// </summary>
   public partial class SupportSettingsControl : UserControl
   {
      /// <summary>
      /// Loads the XAML layout; this view has no code-behind logic.
      /// </summary>
      public SupportSettingsControl()
      {
         InitializeComponent();
      }
   }
}
