namespace Nokia.NokiaPhotos.Utilities
{
    using System.Net;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Turns the XAML of a rich text box's content (sections, paragraphs, lists, runs with bold or
    /// italic, hyperlinks, line breaks) into the HTML of a blog post.
    /// </summary>
    public static class XamlToHtmlConverter
    {
        public static string Xaml2Html(string xaml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xaml);
            StringBuilder html = new StringBuilder();
            Convert(doc.DocumentElement, html);
            return html.ToString();
        }

        private static void Convert(XmlNode node, StringBuilder html)
        {
            if (node is XmlText || node is XmlWhitespace || node is XmlSignificantWhitespace)
            {
                html.Append(WebUtility.HtmlEncode(node.Value));
                return;
            }
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                // Comments, processing instructions and other non-element nodes are dropped along
                // with anything they hold.
                return;
            }

            string tag = null;
            string open = null;
            switch (element.LocalName)
            {
                case "Paragraph": tag = "P"; break;
                case "Bold": tag = "B"; break;
                case "Italic": tag = "I"; break;
                case "Underline": tag = "U"; break;
                case "ListItem": tag = "LI"; break;
                // Only MarkerStyle "Decimal" gives a numbered list; any other marker style, or
                // none, gives a bulleted one.
                case "List": tag = element.GetAttribute("MarkerStyle") == "Decimal" ? "OL" : "UL"; break;
                case "Hyperlink":
                    tag = "A";
                    open = "<A HREF=\"" + WebUtility.HtmlEncode(element.GetAttribute("NavigateUri")) + "\">";
                    break;
                case "LineBreak":
                    html.Append("<BR>");
                    return;
            }
            // Bold and italic set as attributes of a run, span or paragraph.
            bool bold = element.GetAttribute("FontWeight") == "Bold";
            bool italic = element.GetAttribute("FontStyle") == "Italic";

            if (tag != null) html.Append(open ?? "<" + tag + ">");
            if (bold) html.Append("<B>");
            if (italic) html.Append("<I>");
            foreach (XmlNode child in element.ChildNodes)
            {
                Convert(child, html);
            }
            // Closing mirrors opening, so a Paragraph with FontWeight Bold and FontStyle Italic
            // gives <P><B><I>…</I></B></P> and the tags stay nested.
            if (italic) html.Append("</I>");
            if (bold) html.Append("</B>");
            if (tag != null) html.Append("</" + tag + ">");
        }
    }
}
