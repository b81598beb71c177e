/*
 * A window that hosts the TipScreen control and uses the given parameter as its data context. It
 * closes when the control raises its close event. When the control has loaded, it resizes the
 * window to the control and records a local telemetry event.
 */
using System;
using System.Windows;
using AlbeLix.Helper;
using MinoDor.Model.TipScreen;
using DrabeRex;

namespace MinoDor.View.Controls.TipScreen
{
   /// <summary>
   /// Interaktionslogik für TipScreenWindow.xaml
   /// </summary>
   public partial class TipScreenWindow : Window
   {
      public TipScreenWindow(TipScreenParameter parameter)
      {
         // Width and Height start at int.MaxValue; TipScreen_OnLoaded sets the real size from the
         // control.
         Width = int.MaxValue;
         Height = int.MaxValue;
         DataContext = parameter;
         InitializeComponent();
         // A null parameter keeps the window's default startup location and sets a null language.
         if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
         TipScreen.Language = parameter?.Language;
      }

      private void TipScreen_OnOnClose(object sender, EventArgs e)
      {
         Close();
      }
      
      private void TipScreen_OnLoaded(object sender, RoutedEventArgs e)
      {
         this.ResizeToContent(TipScreen, false);
         DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tip_shown", true);
      }
   }
}
