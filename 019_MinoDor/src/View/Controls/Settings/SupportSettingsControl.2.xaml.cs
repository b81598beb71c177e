/*
 * In this part of the class the support settings control's constructor only loads its XAML layout;
 * nothing else is defined here.
 */
using AlbeLix.Helper;
using AlbeLix.Models;
using System.Windows;
using System.Windows.Controls;
using MinoDor.Helper;
using LordaNia.Model;
using MessageBox = System.Windows.MessageBox;

namespace MinoDor.View.Controls.Settings
{
    /// <summary>
    /// Interaction logic for SupportSettingsControl.xaml
    /// </summary>
    public partial class SupportSettingsControl
    {
        public SupportSettingsControl()
        {
            InitializeComponent();
        }
    }
}
