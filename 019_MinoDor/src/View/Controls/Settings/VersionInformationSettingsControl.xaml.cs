using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings
{
   /// <summary>
   /// view for version information settings
   /// </summary>
   public partial class VersionInformationSettingsControl : UserControl
   {
      /// <summary>
      /// Loads the XAML layout; this view has no code-behind logic.
      /// </summary>
      public VersionInformationSettingsControl()
      {
         InitializeComponent();
      }
   }
}
