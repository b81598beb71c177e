/*
 * A WPF user control that exposes a language view model and an entry padding as dependency
 * properties, so its XAML and the parent that hosts it can bind or set both values.
 */
using AlbeLix.Helper;
using LordaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BelnoNix.View.Controls
{
    /// <summary>
    /// Interaction logic for LanguageControl.xaml
    /// </summary>
    public partial class LanguageControl : UserControl
    {
        /// <summary>
        /// Defaults to a zero thickness on every side when no value is set.
        /// </summary>
        public static readonly DependencyProperty EntryPaddingProperty
            = DependencyProperty.Register("EntryPadding", typeof(Thickness), typeof(LanguageControl), new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Stays null until a parent assigns or binds a view model.
        /// </summary>
        public static readonly DependencyProperty LanguageViewModelProperty
            = DependencyProperty.Register("LanguageViewModel", typeof(LanguageViewModel), typeof(LanguageControl), new PropertyMetadata(null));

        public LanguageViewModel LanguageViewModel
        {
            // Reads through the dependency property system, so values supplied by bindings or
            // styles are returned too.
            get { return (LanguageViewModel)GetValue(LanguageViewModelProperty); }
            set { SetValue(LanguageViewModelProperty, value); }
        }

        public Thickness EntryPadding
        {
            get { return (Thickness)GetValue(EntryPaddingProperty); }
            set { SetValue(EntryPaddingProperty, value); }
        }

        public LanguageControl()
        {
            InitializeComponent();
            DebugHelper.IsDesignTime();
        }
    }
}
