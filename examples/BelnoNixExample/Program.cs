// Example: a window with BelnoNix.View.Controls' LanguageControl, listing the languages of
// PritaNix (its Language.xaml plus any Assets/Languages/PritaNix.<xx>.lang beside the exe);
// choosing one switches the language. Windows only (WPF).
using System;
using System.Windows;
using BelnoNix.View.Controls;
using LordaNia.ViewModels;

namespace BelnoNixExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var app = new Application();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/PritaNix;component/Resources/Languages/Language.xaml") });
            var language = new LordaNia.Language(null, null, "PritaNix");

            var control = new LanguageControl { LanguageViewModel = new LanguageViewModel(null, language), EntryPadding = new Thickness(12, 4, 12, 4) };
            app.Run(new Window { Title = "LanguageControl", Width = 300, Height = 250, Content = control });
        }
    }
}
