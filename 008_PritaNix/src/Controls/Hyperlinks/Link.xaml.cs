/*
 * Text link control with bindable Text and Command: a mouse-down raises Click and then runs
 * Command, and hovering underlines MText and shows a hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PritaNix.Controls.Hyperlinks
{
    /// <summary>
    /// Interaction logic for Link.xaml
    /// </summary>
    public partial class Link : UserControl
    {
        public Link()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so Text defaults to null.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Link));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Link));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event System.EventHandler Click;

        /// <summary>
        /// Click fires before Command; the command receives this Link as its parameter and runs
        /// only if CanExecute(this) is true.
        /// </summary>
        private void m_text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Click != null)
                this.Click(this, new System.EventArgs());

            if (this.Command != null && this.Command.CanExecute(this))
                this.Command.Execute(this);
        }
        private void m_text_MouseEnter(object sender, MouseEventArgs e)
        {
            // The underline's decorations are removed before being added, so entering again does
            // not leave duplicate entries.
            foreach (TextDecoration c in System.Windows.TextDecorations.Underline)
            {
                this.MText.TextDecorations.Remove(c);
            }
            this.MText.TextDecorations.Add(System.Windows.TextDecorations.Underline);

            this.Cursor = Cursors.Hand;
        }
        private void m_text_MouseLeave(object sender, MouseEventArgs e)
        {
            // Removes the underline and restores the arrow cursor, which undoes MouseEnter.
            foreach (TextDecoration c in System.Windows.TextDecorations.Underline)
            {
                this.MText.TextDecorations.Remove(c);
            }

            this.Cursor = Cursors.Arrow;
        }
    }
}
