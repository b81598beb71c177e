using System.Windows;

namespace PritaNix.Util
{
    /// <summary>
    /// Hands a control's root element to bindings and styles that need to reach it, for example
    /// {Binding Reference.Element.ActualWidth}.
    /// </summary>
    public class MagicStyleReference
    {
        public FrameworkElement Element { get; }

        public MagicStyleReference(FrameworkElement element)
        {
            Element = element;
        }
    }
}
