/*
 * Turns a small markup language held in Text into TextBlock inlines. OnTextChanged first rewrites
 * bracket, url and style shorthand into XML with UnsimplifyMarkup. CollectItems then parses that
 * XML, and SplitNode walks it recursively, flattening it into a queue of items. Each item carries
 * fully resolved bold, italic, underline, link and style values. GenerateRunsFromItems finally
 * turns each item in order into a Run, LineBreak, Underline or Hyperlink. Text that is not
 * well-formed XML falls back to a single plain run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml;

namespace PritaNix.Controls.TextBlocks
{
    public class FormattedTextBlock : TextBlock
    {
        /// <summary>
        /// Declares its own Text, which hides TextBlock.Text. Setting it therefore goes through
        /// OnTextChanged instead of TextBlock's plain-text handling.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FormattedTextBlock), new FrameworkPropertyMetadata(OnTextChanged)
        {
        });

        /// <summary>
        /// One piece of flattened output: either a line break, whose Content stays null, or text
        /// with its formatting already resolved from all enclosing tags.
        /// </summary>
        class FormattedTextItem
        {
            public FormattedTextItem(string content, bool isBold, bool isItalic, bool isUnderlined, string url = null, string styleKey = null)
            {
                Content = content;
                IsBold = isBold;
                IsItalic = isItalic;
                IsUnderlined = isUnderlined;
                Url = url;
                StyleKey = styleKey;
            }

            public FormattedTextItem(bool isBreak = false)
            {
                IsBreak = isBreak;
            }
            public string Content { get; }
            public bool IsBold { get; }
            public bool IsItalic { get; }
            public bool IsUnderlined { get; }
            public string Url { get; set; }
            public string StyleKey { get; set; }
            public bool IsBreak { get; }
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedTextBlock textBlock = (FormattedTextBlock)d;
            if (textBlock == null) return;

            // Existing inlines are cleared first, so a null or empty value leaves the block empty.
            textBlock.Inlines.Clear();

            string newText = e.NewValue as string;
            if (string.IsNullOrEmpty(newText)) return;

            newText = UnsimplifyMarkup(newText);

            Queue<FormattedTextItem> items = CollectItems(textBlock, newText);

            GenerateRunsFromItems(textBlock, items);
        }


        //Text format items are complicated and have many repeated possibilities for font properties.
        static void GenerateRunsFromItems(FormattedTextBlock textBlock, Queue<FormattedTextItem> items)
        {
            // Items are taken in document order, so the inline order matches the markup order.
            while (items.Count > 0)
            {
                FormattedTextItem item = items.Dequeue();
                if (item.IsBreak)
                {
                    textBlock.Inlines.Add(new LineBreak());
                }
                else
                {
                    // Non-bold and non-italic runs are set explicitly to Normal. Each run
                    // therefore shows exactly the formatting resolved for it, starting from the
                    // block's own weight and style.
                    var run = new Run(item.Content)
                    {
                        FontWeight = item.IsBold ? FontWeights.Bold : FontWeights.Normal,
                        FontStyle = item.IsItalic ? FontStyles.Italic : FontStyles.Normal,
                
                    };

                    if (!string.IsNullOrEmpty(item.StyleKey))
                    {
                        // A key that is not found gives a null Style. A resource of another type
                        // makes the cast throw.
                        run.Style = (System.Windows.Style)textBlock.TryFindResource(item.StyleKey);
                    }

                    // Underline is checked before the link, so an underlined item that also has a
                    // url becomes an Underline and not a Hyperlink.
                    if (item.IsUnderlined)
                    {
                        // The pen takes the block's Foreground at the moment the inlines are
                        // built; a later Foreground change does not recolor the line.
                        var td = new TextDecoration
                        {
                            Pen = new System.Windows.Media.Pen { Brush = textBlock.Foreground },
                        };
                        var underline = new Underline(run)
                        {
                            TextDecorations = new TextDecorationCollection() { td }
                        };
                        textBlock.Inlines.Add(underline);
                    }
                    else if (!string.IsNullOrEmpty(item.Url) && Uri.TryCreate(item.Url, UriKind.Absolute, out Uri uri))
                    {
                        var link = new Hyperlink(run);
                        // Only an absolute address becomes a link; any other address is shown as
                        // plain text.
                        link.NavigateUri = uri;
                        link.RequestNavigate += Link_RequestNavigate;
                        textBlock.Inlines.Add(link);
                    }
                    else
                    {
                        textBlock.Inlines.Add(run);
                    }
                }
            }
        }

        //Converts the simplified markup (square brackets, <url=...> and <style=...>) into XML before it's parsed.
        static string UnsimplifyMarkup(string text)
        {
            // Brackets are converted only when a closing "[/" or a self-closing "/]" appears; "[["
            // and "]]" survive as literal brackets. Example: "[b]Hi[/b] [[x]]" becomes "<b>Hi</b>
            // [x]". "[b]Hi" alone is left as it is.
            if (text.Contains("[/") || text.Contains("/]"))
            {
                text = text.Replace("[[", "<<<").Replace("]]", ">>>").Replace('[', '<').Replace(']', '>').Replace("<<<", "[").Replace(">>>", "]");
            }

            // Makes a bare line break well-formed for the XML parser.
            text = text.Replace("<br>", "<br/>");

            // Example: "[url=home]Home[/url]" becomes "<url=home>Home</url>", then
            // "<a=home>Home</a>", then "<a href="home">Home</a>". Because "home" is not an
            // absolute URI, it is shown as plain text.
            text = Regex.Replace(text, "<(/?)url", "<$1a");
            text = Regex.Replace(text, "<(/?)style", "<$1s");
            text = Regex.Replace(text, "<s=\"?([^\">]+)\"?>", "<s key=\"$1\">");
            text = Regex.Replace(text, "<a=\"?([^\">]+)\"?>", "<a href=\"$1\">");

            return text;
        }

        /// <summary>
        /// Opens the link's URI with Process.Start, and Handled stops any further handling of the
        /// navigation.
        /// </summary>
        private static void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

        static Queue<FormattedTextItem> CollectItems(FormattedTextBlock textBlock, string newText)
        {
            Queue<FormattedTextItem> items = new Queue<FormattedTextItem>();

            // On malformed XML, the rewritten string becomes one run. For example, "[b]x[/i]" was
            // rewritten to "<b>x</i>" and is shown with those angle brackets.
            try
            {
                var doc = new XmlDocument();
                // With no resolver, the parser fetches no external resources while loading.
                doc.XmlResolver = null;
                // The wrapping root lets the markup hold plain text or many top-level nodes, and
                // SelectNodes("text") returns just that root.
                doc.LoadXml("<text>" + newText + "</text>");
                var nodes = doc.SelectNodes("text");

                // Starting formatting comes from the block itself. A weight of at least Bold
                // counts as bold, so SemiBold does not and ExtraBold does.
                SplitNodes(items, nodes,
                    textBlock.FontWeight >= FontWeights.Bold,
                    textBlock.FontStyle == FontStyles.Italic,
                    textBlock.TextDecorations.Any(td => td.Location == TextDecorationLocation.Underline)
                );
            }
            catch (XmlException)
            {
                //The XML document was not well formed, just show the whole thing as plain text
                items.Enqueue(new FormattedTextItem(
                    newText,
                    textBlock.FontWeight >= FontWeights.Bold,
                    textBlock.FontStyle == FontStyles.Italic,
                    textBlock.TextDecorations.Any(td => td.Location == TextDecorationLocation.Underline)));
            }

            return items;
        }

        /// <summary>
        /// The formatting values are passed by value, so a tag affects only its own subtree and
        /// never its siblings.
        /// </summary>
        static void SplitNodes(Queue<FormattedTextItem> items, XmlNodeList nodes, bool isBold, bool isItalic, bool isUnderlined, string url = null, string styleKey = null)
        {
            foreach (XmlNode node in nodes)
            {
                SplitNode(items, node, isBold, isItalic, isUnderlined, url, styleKey);
            }
        }

        static void SplitNode(Queue<FormattedTextItem> items, XmlNode node, bool isBold, bool isItalic, bool isUnderlined, string url, string styleKey)
        {
            // Only Text nodes produce content; comments, CDATA and other node types add nothing.
            if (node.NodeType == XmlNodeType.Text)
            {
                items.Enqueue(new FormattedTextItem(
                    node.InnerText,
                    isBold,
                    isItalic,
                    isUnderlined,
                    url,
                    styleKey
                ));
            }
            else if (node.NodeType == XmlNodeType.Element)
            {
                // An element with content sets its flag and recurses, while unknown names pass
                // their formatting through unchanged. An <a> without href, or an <s> without key,
                // resets the url or style to null for its content. An empty element with content
                // names, such as "<b/>", adds nothing.
                if (node.HasChildNodes)
                {
                    if (node.Name.Equals("b")) isBold = true;
                    else if (node.Name.Equals("i")) isItalic = true;
                    else if (node.Name.Equals("u")) isUnderlined = true;
                    else if (node.Name.Equals("a")) url = node.Attributes["href"]?.Value;
                    else if (node.Name.Equals("s")) styleKey = node.Attributes["key"]?.Value;

                    SplitNodes(items, node.ChildNodes, isBold, isItalic, isUnderlined, url, styleKey);
                }
                else
                {
                    // Empty elements stand for a break or a literal character, and any other empty
                    // name adds nothing. These characters keep bold, italic and underline but get
                    // no url or style, so inside a link they render as a plain run.
                    if (node.Name.Equals("br"))
                    {
                        items.Enqueue(new FormattedTextItem(true));
                    }
                    else if (node.Name.Equals("lt"))
                    {
                        items.Enqueue(new FormattedTextItem("<", isBold, isItalic, isUnderlined));
                    }
                    else if (node.Name.Equals("gt"))
                    {
                        items.Enqueue(new FormattedTextItem(">", isBold, isItalic, isUnderlined));
                    }
                    else if (node.Name.Equals("sl"))
                    {
                        items.Enqueue(new FormattedTextItem("/", isBold, isItalic, isUnderlined));
                    }
                    else if (node.Name.Equals("ob"))
                    {
                        items.Enqueue(new FormattedTextItem("[", isBold, isItalic, isUnderlined));
                    }
                    else if (node.Name.Equals("cb"))
                    {
                        items.Enqueue(new FormattedTextItem("]", isBold, isItalic, isUnderlined));
                    }
                }
            }
        }
    }
}
