/*
 * In this part of the class the constructor only loads the XAML layout of the language settings
 * control; no other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.Helper;
using LordaNia.Model;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace MinoDor.View.Controls.Settings
{
    /// <summary>
    /// Interaction logic for LanguageSettingsControl.xaml
    /// </summary>
    public partial class LanguageSettingsControl
    {
        public LanguageSettingsControl()
        {
            InitializeComponent();
        }
    }
}
