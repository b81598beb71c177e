/*
 * A WPF user control that wraps its XAML element named Ref in a read-only MagicStyleReference.
 */
using PritaNix.Util;
using System.Windows.Controls;

namespace BelnoNix.View.Controls
{
    /// <summary>
    /// Interaction logic for LanguageEntryControl.xaml
    /// </summary>
    public partial class LanguageEntryControl : UserControl
    {
        public MagicStyleReference Reference { get; }

        public LanguageEntryControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which is what assigns the named Ref field.
            Reference = new MagicStyleReference(Ref);
        }
    }
}
