using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPRichMessageBox : NPDialogBase
    {
        public NPRichMessageBox()
            : base()
        {
            InitializeComponent();
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each piece gets its own Paragraph, so a link and the text around it land on separate
        /// lines. Empty input yields one paragraph holding an empty Run.
        /// </summary>
        public static FlowDocument StringToFlowDocument(string strText, Brush brush)
        {
            FlowDocument doc = new FlowDocument();
            doc.Foreground = brush;

            string remaindstr = strText;
            while (true)
            {
                int curIndex = remaindstr.IndexOf("http://");
                int httpsIndex = remaindstr.IndexOf("https://");

                // The two prefixes differ at their fifth character, so they never start at the
                // same index; whichever appears first is handled. An index of -1 means that prefix
                // is absent.
                if (curIndex != -1 && (curIndex < httpsIndex || httpsIndex == -1))
                {
                    string strsubstr;

                    // Text before the link is emitted alone. The next pass then finds the link at
                    // index 0.
                    if (curIndex != 0)
                    {
                        strsubstr = remaindstr.Substring(0, curIndex);
                        doc.Blocks.Add(new Paragraph(new Run(strsubstr)));
                        remaindstr = remaindstr.Substring(curIndex);
                    }
                    else
                    {
                        int endIndex = LinkEndIndex(remaindstr);
                        if (endIndex == -1)
                        {
                            string hyperLink = remaindstr;
                            Hyperlink hyperlink = NewHyperlink(hyperLink, brush);
                            doc.Blocks.Add(new Paragraph(hyperlink));
                            remaindstr = "";
                        }
                        else
                        {
                            string hyperLink = remaindstr.Substring(0, endIndex);
                            Hyperlink hyperlink = NewHyperlink(hyperLink, brush);
                            doc.Blocks.Add(new Paragraph(hyperlink));
                            remaindstr = remaindstr.Substring(endIndex);
                        }
                    }
                }
                else if (httpsIndex != -1 && (httpsIndex < curIndex || curIndex == -1))
                {
                    string strsubstr;

                    if (httpsIndex != 0)
                    {
                        strsubstr = remaindstr.Substring(0, httpsIndex);
                        doc.Blocks.Add(new Paragraph(new Run(strsubstr)));
                        remaindstr = remaindstr.Substring(httpsIndex);
                    }
                    else
                    {
                        int endIndex = LinkEndIndex(remaindstr);
                        if (endIndex == -1)
                        {
                            string hyperLink = remaindstr;
                            Hyperlink hyperlink = NewHyperlink(hyperLink, brush);
                            doc.Blocks.Add(new Paragraph(hyperlink));
                            remaindstr = "";
                        }
                        else
                        {
                            string hyperLink = remaindstr.Substring(0, endIndex);
                            Hyperlink hyperlink = NewHyperlink(hyperLink, brush);
                            doc.Blocks.Add(new Paragraph(hyperlink));
                            remaindstr = remaindstr.Substring(endIndex);
                        }
                    }
                }
                else
                {
                    doc.Blocks.Add(new Paragraph(new Run(remaindstr)));
                    remaindstr = "";
                }
                // Every pass removes at least one character, since a link end lies past its "://".
                // The loop therefore ends once all text is consumed.
                if (!(remaindstr.Length > 0))
                    break;
            }
            return doc;
        }

        /// <summary>
        /// The link text is shown as given, in the document's brush, with a hand cursor. Clicks are
        /// handled by the preview handler rather than the hyperlink's own navigation.
        /// </summary>
        private static Hyperlink NewHyperlink(string strLink, Brush brush)
        {
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(hyperLink_PreviewMouseLeftButtonDown);
            hyperlink.Cursor = Cursors.Hand;
            // NavigateUri is left unset if the text is not a valid absolute URI.
            Uri uri;
            if (Uri.TryCreate(strLink, UriKind.Absolute, out uri))
                hyperlink.NavigateUri = uri;
            hyperlink.Inlines.Add(new Run(strLink));
            hyperlink.Foreground = brush;
            return hyperlink;
        }

        /// <summary>
        /// Marking the event handled stops further handling of the click. That happens both after
        /// launching and when there is no address to launch.
        /// </summary>
        private static void hyperLink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link.NavigateUri == null) { e.Handled = true; return; }
            string strLink = link.NavigateUri.ToString();
            // Starting a process with a URI string opens it with the system's default handler for
            // that scheme.
            Process.Start(strLink);
            e.Handled = true;
        }

        /// <summary>
        /// Scanning starts just after "://". The end is the first character IllegalChar rejects, or
        /// the string length if none is found.
        /// </summary>
        private static int LinkEndIndex(string strLink)
        {
            int pos = strLink.IndexOf("://");
            if (pos == -1) return -1;

            for (int pos2 = pos + ("://").Length; pos2 < strLink.Length; ++pos2)
            {
                if (IllegalChar(strLink[pos2])) return pos2;
            }
            return strLink.Length;
        }

        private static bool IllegalChar(char c)
        {
            if (Char.IsLetterOrDigit(c)) return false;

            string strAllowable = "&?_-./=";
            if (strAllowable.IndexOf(c) != -1) return false;

            return true;
        }

        /// <summary>
        /// This hides the base Show. ShowDialog blocks the caller until the dialog is closed.
        /// </summary>
        public static new void Show(string messageBoxText, string caption)
        {
            NPRichMessageBox msgBox = new NPRichMessageBox();
            msgBox.Message.Document = StringToFlowDocument(messageBoxText, Brushes.Black);
            msgBox.Message.IsReadOnly = true;
            msgBox.Title = caption;
            msgBox.ShowDialog();
        }
    }
}
