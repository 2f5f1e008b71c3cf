/*
 * A dialog for composing a blog post from the current selection and handing it to a weblog posting
 * service. The constructor resolves the selected image and video items, then starts two
 * asynchronous controller operations, tagged with per-dialog GUIDs: building post objects and
 * refreshing accounts. Their event handlers fill the item list and weblog picker and set the two
 * readiness flags behind IsDialogContentReady. Send converts the rich text to HTML and can strip
 * GPS data or rescale each JPEG into a temp copy. It then submits the post, hides the dialog and
 * shows a progress dialog whose outcome either closes this dialog or shows it again.
 */
namespace Nokia.NokiaPhotos.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    using Nokia.NokiaPhotos.ClassLibrary;
    using Nokia.NokiaPhotos.Controllers;
    using Nokia.NokiaPhotos.Data;
    using Nokia.NokiaPhotos.DataStoreLib;
    using Nokia.NokiaPhotos.Utilities;
    using Nokia.PCFramework.UI.Controls;

    using LBDomainObjectsLib;

    using LBEnumLib;

    using LBWeblogServiceLib;
    using MItems = Nokia.MPlatform.MItems;
    using NPResources = Nokia.NokiaPhotos.NPResources;

    /// <summary>    
    /// Interaction logic for NPBlogPostDialog.xaml
    /// </summary>
    public partial class NPBlogPostDialog
        : NPDialogBase, INotifyPropertyChanged
    {
        private bool abort;
        /// <summary>
        /// Set by the accounts-refresh completion handler; combined with _blogpostObjectsReady to
        /// form IsDialogContentReady.
        /// </summary>
        private bool _accountsReady = false;
        private bool _blogpostObjectsReady = false;
        /// <summary>
        /// GUID passed as the user state of RefreshAccountsAsync, so completion events for other
        /// callers of the shared controller are ignored and this operation can be cancelled on
        /// close.
        /// </summary>
        private string _asyncRefreshAccountId;
        /// <summary>
        /// GUID passed as the user state of CreateNPBlogPostObjectsAsync; progress and completion
        /// events are matched against it, and it is used to cancel the operation.
        /// </summary>
        private string _asyncNPBlogPostCreateId;
        /// <summary>
        /// Filled one object at a time by the create-progress handler and bound to BlogDisplayView;
        /// Send iterates it to build the post.
        /// </summary>
        private ObservableCollection<NPBlogPostObject> items = new ObservableCollection<NPBlogPostObject>();
        private NPWeblogController weblogController;
        /// <summary>
        /// Starts as a one-entry placeholder list and is replaced by the controller's Weblogs once
        /// accounts are refreshed; PostTo.SelectedIndex indexes into it.
        /// </summary>
        private ObservableCollection<NPWeblog> weblogs;
        private ObservableCollection<NPObject> selItems = new ObservableCollection<NPObject>();
        private NPProgressDialog progDialog;
        /// <summary>
        /// Set when Send is pressed, so closing afterwards skips the discard-changes prompt.
        /// </summary>
        private bool sent = false;
        private string strHTML = "";
        /// <summary>
        /// Re-entrancy guard: trimming the document inside BlogText_TextChanged raises TextChanged
        /// again, and this flag makes the nested call return at once.
        /// </summary>
        private bool m_bTextChanging = false;
        /// <summary>
        /// Limit in characters, measured on the whole document's TextRange text.
        /// </summary>
        private readonly int m_nMaxBlogTextLength = 5000;

        /// <summary>
        /// Initializes a new instance of the <see cref="NPBlogPostDialog"/> class.
        /// </summary>
        /// <param name="controller">
        /// Wblog Controller
        /// </param>
        public NPBlogPostDialog(NPWeblogController controller)
        {
            this.InitializeComponent();
            // Hooked first so any close, including Cancel, goes through the discard prompt and
            // cancels the pending async operations.
            this.Closing += this.NPBlogPostDialog_Closing;

            this.weblogController = controller;

            // set the text layout padding
            this.BlogText.Document.LineHeight = 1.0;

            // Set up Max limit for the text
            this.BlogText.TextChanged += this.BlogText_TextChanged;

            // Placeholder entry showing an "updating" title while the picker stays disabled; the
            // refresh-completed handler swaps in the real list and enables it.
            NPWeblog dummy = new NPWeblog();
            dummy.Title = NPResources.NPResourceUtilities.GetUIString("IDS_ACCOUNT_UPDATING");
            this.weblogs = new ObservableCollection<NPWeblog>();
            this.weblogs.Add(dummy);
            this.PostTo.DataContext = this.weblogs;
            this.PostTo.SelectedIndex = 0;
            this.PostTo.IsEnabled = false;
            this._asyncRefreshAccountId = Guid.NewGuid().ToString();
            // Subscribed before RefreshAccountsAsync is started further down, so the completion
            // event cannot arrive unhandled.
            this.weblogController.RefreshAccountsCompleted += this.weblogController_RefreshAccountsCompleted;

            using (NPPerformanceTimer ob = new NPPerformanceTimer("NPBlogPostDialog:ctor"))
            {

                // Items only, in view-dependent order; see GetPostSelection.
                List<string> selUUIDs = this.GetPostSelection();

            // Builds a query filter limited to the mime types of the Video and Image schema types
            // and to files that still exist; for types "x" and "y" the result is: Item.ItemType IN
            // ("x", "y") AND File.FileMissing = 0.
            List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypes(NPCTHelper.Instance.SchemaTypeToCLSIDs["Video"].ToArray());
            mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypes(NPCTHelper.Instance.SchemaTypeToCLSIDs["Image"].ToArray()));
            string typeCondition = "Item.ItemType IN (";

            for (int i = 0; i < mimeTypes.Count; i++)
            {
                typeCondition = typeCondition + "\"" + mimeTypes[i] + "\"";
                // A separator goes after every entry but the last, so the list has no trailing
                // comma.
                if (i < mimeTypes.Count - 1)
                {
                    typeCondition += ", ";
                }
            }

            typeCondition += ") AND File.FileMissing = 0";


            // Replaces the empty initial collection; TrueCount and the post-object creation both
            // work from this result.
            this.selItems = NPUIGlobals.ContentController.GetSortedNPObjects("Item*", selUUIDs, typeCondition, NPUIGlobals.CurrentView.GetDS());
            }
            NPRotationController rot = new NPRotationController(NPUIGlobals.CurrentView.GetDS());
            // Done before the post objects are created, which receive the same selItems
            // collection.
            rot.RotateToTempFolder(this.selItems, 0);

            this._asyncNPBlogPostCreateId = Guid.NewGuid().ToString();
            // Both handlers are attached before the async call starts and are removed together in
            // the completed handler.
            this.weblogController.CreateNPBlogPostObjectsProgress += this.weblogController_CreateNPBlogPostObjectsProgress;
            this.weblogController.CreateNPBlogPostObjectsCompleted += this.weblogController_CreateNPBlogPostObjectsCompleted;

            this.weblogController.CreateNPBlogPostObjectsAsync(this.selItems, this._asyncNPBlogPostCreateId);

            // items is still empty here; it grows as progress events arrive.
            this.BlogDisplayView.DataContext = this.items;
            this.BlogDisplayView.SelectionChanged += this.BlogDisplayView_SelectionChanged;
            // The text grid and Send button bind to this dialog, which raises PropertyChanged for
            // IsBold, IsItalic and the readiness flags.
            this.BlogTextGrid.DataContext = this;
            this.BlogText.SelectionChanged += this.BlogText_SelectionChanged;
            this.SendButton.DataContext = this;

            this.weblogController.RefreshAccountsAsync(this._asyncRefreshAccountId);

            this.sent = false;
        }

        /// <summary>
        /// Plain text of a single block or inline element, used to compare a paragraph's length
        /// against the overflow.
        /// </summary>
        private static string GetText(TextElement textElem)
        {
            TextRange tr = new TextRange(textElem.ContentStart, textElem.ContentEnd);
            return tr.Text;
        }

        private static string GetText(FlowDocument flowDoc)
        {
            TextRange tr = new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);
            return tr.Text;
        }


        /// <summary>
        /// Trims the document back to m_nMaxBlogTextLength after an edit, working backwards from
        /// the caret's paragraph. Example: 5003 characters with the caret in a 100-character
        /// paragraph gives delLength 3, and three characters before the caret are deleted. If the
        /// overflow is at least the whole paragraph's length, the paragraph is removed and its
        /// previous block is tried next.
        /// </summary>
        private void BlogText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.m_bTextChanging == true)
            {
                return;
            }

            this.m_bTextChanging = true;

            Block cp = this.BlogText.CaretPosition.Paragraph;
            int delLength = 0;
            // Stops once the text fits, or when there is no paragraph left to trim (cp becomes
            // null after the first block is passed).
            while (this.BlogText.CaretPosition != null && cp != null && GetText(this.BlogText.Document).Length > this.m_nMaxBlogTextLength)
            {
                // Only delete text if exceeds Maximam length
                delLength = GetText(this.BlogText.Document).Length - this.m_nMaxBlogTextLength;

                if (GetText(cp).Length <= delLength)
                {
                    Block cpTemp = cp;
                    cp = cp.PreviousBlock;
                    this.BlogText.Document.Blocks.Remove(cpTemp);
                }
                else
                {
                    // Deletes backwards from the caret within its run; when this does not clear
                    // the overflow, the branch below moves on to the previous block.
                    this.BlogText.CaretPosition.DeleteTextInRun(-delLength);

                    // To avoid mutiple blocks
                    if (GetText(this.BlogText.Document).Length > this.m_nMaxBlogTextLength)
                    {
                        // An emptied paragraph is removed rather than left as a blank line;
                        // otherwise only cp moves back.
                        if (GetText(cp).Length == 0)
                        {
                            Block cpTemp = cp;
                            cp = cp.PreviousBlock;
                            this.BlogText.Document.Blocks.Remove(cpTemp);
                        }
                        else
                        {
                            cp = cp.PreviousBlock;
                        }

                        if (cp != null)
                        {
                            // Moves the caret to the end of the next block to trim, so the
                            // following DeleteTextInRun works there.
                            this.BlogText.CaretPosition = cp.ContentEnd;
                        }
                    }
                }
            }

            this.m_bTextChanging = false;
        }

        private void NPBlogPostDialog_Closing(object sender, CancelEventArgs e)
        {
            // Closing proceeds without asking once the post was sent; otherwise only a Yes to the
            // discard prompt lets it close.
            if (this.sent
                || NPMessageBox.Show(
                    Window.GetWindow(this),
                    NPResources.NPResourceUtilities.GetUIString("IDS_DISCARD_ALL_CHANGES"),
                    NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                    MessageBoxButton.YesNo,
                    ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
            {
                if (this.weblogController != null)
                {
                    // Both tokens are cancelled whether or not the operations have finished.
                    this.weblogController.CancelAsync(this._asyncRefreshAccountId);
                    this.weblogController.CancelAsync(this._asyncNPBlogPostCreateId);
                }
            }
            else
            {
                // Keeps the dialog open when the user answers No.
                e.Cancel = true;
            }


            // move input focus to main window.
            // in a multi-monitor environment with different dpi for 
            //  each monitor, the click event that invoked the upload
            //  workflow remains on the stack. Once the click event exits,
            //  the focus is being relinquished.  Therefore we need to
            //  bring the main window into focus to prevent the main window 
            //  from relinquishing the focus back to the desktop
            NPUIGlobals.MainWindow.Activate();
        }
        /// <summary>
        /// Retrieves the current selection, keeping only items,
        /// ordered by creation date.
        /// </summary>
        /// <returns>
        /// List of GUIDs.
        /// </returns>
        private List<string> GetMapSelection()
        {
            // Get the GUIDs of the selected content
            List<string> selUUIDs = NPUIGlobals.GetCurrentSelection();

            // Returns early so no query is built with an empty GUID list.
            if (selUUIDs.Count == 0)
            {
                return selUUIDs;
            }

            // Strip the selection of any NPObjects
            string qryCondition
                = "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(selUUIDs);

            string qrySorting = "ORDER BY Item.CreationDate ASC";

            // Querying the "Item" type drops any non-item GUIDs from the selection, and the result
            // comes back ordered by creation date, oldest first.
            MItems.IMEnum fetchResult
                = MDataStoreUtils.DataStore.Get("Item", qryCondition, qrySorting);
            List<string> finalSelection = new List<string>();
            foreach (MItems.IMItem item in fetchResult)
            {
                finalSelection.Add(item.GUID);
            }
            return finalSelection;
        }
        /// <summary>
        /// Get post selection.
        /// 
        /// In Timeline and Full screen views - should return the current
        /// selection. In "Page view" should return the selection as it 
        /// appears on the page.
        /// 
        /// Note, this method will exclude any NPObjects and only return
        /// IMItems.
        /// 
        /// Note, if "Page view" no content is selected (i.e. intro page is 
        /// current) then empty list is returned.
        /// </summary>
        /// <returns>
        /// List of strings representing the GUIDs of the images as displayed 
        /// in the page view.
        /// </returns>
        private List<string> GetPostSelection()
        {
            // Filled only in the organize-view branch; the other branches return directly.
            List<string> selUUIDs = new List<string>();

            // use the selection in the Full screen and Timeline views
            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
            {
                return NPUIGlobals.GetCurrentSelection();
            }

            // Newly imported items - not yet committed to DB - will never 
            // appear in the page view, and will thus not be found amongst the
            // current selection. In this case we still want to use the current
            // selection.
            if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView && NPUIGlobals.PageOrganise.SortedItemsInView.Count > 0)
            {
                // Keeps the selection's own order and adds each selected id at most once, only
                // when it is also on the current page.
                foreach (string id in NPUIGlobals.GetCurrentSelection())
                {
                    foreach (string pageID in NPUIGlobals.PageOrganise.SortedItemsInView)
                    {
                        if (id == pageID)
                        {
                            selUUIDs.Add(pageID);
                            break;
                        }
                    }
                }
            }
            else if (NPUIGlobals.CurrentViewType == ENPViewType.MapView)
            {
                return this.GetMapSelection();
            }
            else
            {
                // Also reached in organize view when the page shows no items, so newly imported
                // items in the selection are still posted.
                return NPUIGlobals.GetCurrentSelection();
            }
            return selUUIDs;
        }

#region INotifyPropertyChanged Members

        /// <summary>
        /// Local event handler
        /// </summary>
        private PropertyChangedEventHandler en;

        /// <summary>
        /// Explicit accessors store handlers in en and serialize add and remove on this instance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { en += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { en -= value; }
        }
#endregion

        /// <summary>
        /// local method to initiate propert changed event
        /// </summary>
        /// <param name="prop">property name</param>
        protected void OnPropertyChanged(string prop)
        {
            // Any exception thrown by a listener is swallowed here, so a failing binding never
            // interrupts a setter or selection handler.
            try
            {
                if (en != null)
                {
                    en(this, new PropertyChangedEventArgs(prop));
                }
            }
            catch (Exception)
            {
                // Protect Against Memory Exceptions - DO NOT CUT THIS CATCH
            }
        }

        private bool _isBold;
        private bool _isItalic;

        private void BlogText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Reads formatting over the selection; with mixed formatting GetPropertyValue returns
            // an unset value whose string is neither "Bold" nor "Italic", so both flags become
            // false.
            TextRange tr = new TextRange(this.BlogText.Selection.Start, this.BlogText.Selection.End);
            
            this._isBold = (tr.GetPropertyValue(TextElement.FontWeightProperty).ToString() == "Bold");
            this._isItalic = (tr.GetPropertyValue(TextElement.FontStyleProperty).ToString() == "Italic");

            // Listeners are notified here; the IsBold and IsItalic setters do not raise
            // PropertyChanged.
            this.OnPropertyChanged("IsBold");
            this.OnPropertyChanged("IsItalic");
        }

        private void BlogDisplayView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears any selection at once, so items in the preview list never stay selected.
            this.BlogDisplayView.SelectedItem = null;
        }

        public bool Abort
        {
            get
            {
                return this.abort;
            }
        }

        /// <summary>
        /// Number of items resolved from the selection; handed to the posting listener as the item
        /// count for progress.
        /// </summary>
        public int TrueCount
        {
            get
            {
                return this.selItems.Count;
            }
        }

        /// <summary>
        /// Exposes the token so callers can match or cancel the accounts refresh.
        /// </summary>
        public string AsyncRefreshAccountId
        {
            get { return this._asyncRefreshAccountId; }
        }

        public string AsyncNPBlogPostCreateId
        {
            get { return this._asyncNPBlogPostCreateId; }
        }


#region ICommand

        /// <summary>
        /// Opens the help topic for weblog posting.
        /// </summary>
        private void OnHelp(object sender, RoutedEventArgs e)
        {
            WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_WEBLOG_POST);
        }


        /// <summary>
        /// Goes through NPBlogPostDialog_Closing, so the discard prompt appears.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public bool IsBold
        {
            get { return this._isBold; }
            set { this._isBold = value; }
        }

        public bool IsItalic
        {
            get { return this._isItalic; }
            set { this._isItalic = value; }
        }

        private void BoldButton_Click(object sender, RoutedEventArgs e)
        {
            // Focus is given back to the editor so typing continues in the formatted selection.
            EditingCommands.ToggleBold.Execute(null, this.BlogText);
            this.BlogText.Focus();
        }

        private void ItalicButton_Click(object sender, RoutedEventArgs e)
        {
            EditingCommands.ToggleItalic.Execute(null, this.BlogText);
            this.BlogText.Focus();
        }

        private void BulletsButton_Click(object sender, RoutedEventArgs e)
        {
            EditingCommands.ToggleBullets.Execute(null, this.BlogText);
            this.BlogText.Focus();
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            NPHyperlinkDialog hypDialog = new NPHyperlinkDialog();

            // Leading bullet characters and whitespace are ignored, so a selection made only of a
            // bullet marker does not get a link.
            string target = this.BlogText.Selection.Text.TrimStart('•').TrimStart();
            if (target.Length == 0)
            {
                return;
            }

            if (hypDialog.ShowDialog().Value)
            {
                string linkText = hypDialog.LinkText.Text;
                // Wraps the current selection in a hyperlink; the text entered in the dialog
                // becomes its address.
                Hyperlink hlink = new Hyperlink(this.BlogText.Selection.Start, this.BlogText.Selection.End);
                // With no selected text, the entered link text is inserted as the visible text and
                // selected.
                if (this.BlogText.Selection.Text.Length == 0)
                {
                    hlink.Inlines.Add(new Run(linkText));
                    this.BlogText.Selection.Select(hlink.Inlines.FirstInline.ContentStart, hlink.Inlines.FirstInline.ContentEnd);
                }
                
                hlink.NavigateUri = new Uri(linkText);

                this.BlogText.Focus();
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Set first so the Close that follows a successful upload skips the discard prompt.
            this.sent = true;

            TextRange tr = new TextRange(this.BlogText.Document.ContentStart, this.BlogText.Document.ContentEnd);
            
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // The rich text is serialized to XAML and read back as a string for the HTML
            // converter.
            tr.Save(stream, DataFormats.Xaml);
            stream.Position = 0;

            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
            string asXaml = sr.ReadToEnd();
            try
            {
                // A conversion failure leaves the HTML body empty; the plain-text body is still
                // sent.
                this.strHTML = XamlToHtmlConverter.Xaml2Html(asXaml);
            }
            catch (Exception)
            {
                this.strHTML = "";
            }

            // Paragraphs become line breaks: "<P>a</P><P>b</P>" turns into "a<BR>b<BR>". Only
            // uppercase tags match these replacements.
            this.strHTML = this.strHTML.Replace("<P>", "");
            this.strHTML = this.strHTML.Replace("</P>", "<BR>");

            ILBWeblogPost weblogPost = new LBWeblogPostClass();

            weblogPost.Title = this.PostTitle.Text;


            ILBWeblogs weblog = new LBWeblogsClass();
            
            // Due to desync between Weblogs and Accounts, it was causing crashes
            // to directly access, fetch and compare Weblogs[i], so used server-
            // provided WeblogIndex instead.
            weblog.WeblogIndex = this.weblogs[this.PostTo.SelectedIndex].WeblogIndex;
            weblog.Title = this.weblogs[this.PostTo.SelectedIndex].Title;
            weblogPost.Weblog = weblog;

            weblogPost.MessageBodyHTML = this.strHTML;

            weblogPost.MessageBodyText = tr.Text;

            ILBObjectEnum postObjects = new LBValueObjectEnumClass();

            // GUIDs in the same order as items, so thumbnails can be paired by position below.
            List<string> uuids = new List<string>();
            foreach (NPBlogPostObject blogItem in this.items)
            {
                uuids.Add(blogItem.Item.GUID);
            }


            NPWeblogAccount account = this.weblogController.GetAccount(this.weblogs[this.PostTo.SelectedIndex]);

            if (account == null)
            {
                // Raised after sent is already true and before anything is posted.
                throw new Exception("Bad account. Cannot post");
            }

            // Each item is given the thumbnail at the same position in this enumeration, counted
            // by count.
            MItems.IMEnum thumbnails = Nokia.NokiaPhotos.Controllers.NPThumbnailController.GetThumbnails(uuids);
            int count = 0;

            foreach (NPBlogPostObject blogItem in this.items)
            {
                ILBWeblogPostObject postObject = new LBWeblogPostObjectClass();
                
                postObject.Caption = blogItem.Description;

                // If Tags should be included, add them to the media file
                if (blogItem.IncludeTags.Value)
                {
                    // Tags are written onto the item itself, so they go out with the media file.
                    blogItem.Item.Properties["Tags", "http://schemas.nokia.com/onlinesharing/2006/category#tags"] = blogItem.Tags;
                }

                // If Location should be included, add it as GPS data to both image and location data to the
                // post object.
                if (blogItem.IncludeLocation.Value)
                {
                    // Builds a point string as "latitude longitude"; for example 60.5 and 24.25
                    // give "60.5 24.25".
                    double latitude = (double)blogItem.Item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
                    double longitude = (double)blogItem.Item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
                    blogItem.Item.Properties["point", "http://www.georss.org/georss"] = string.Format("{0} {1}", latitude, longitude);
                }
                else
                {
                    // If the location is not included, we must remove the existing GPS data from the image.
                    try
                    {
                        // The GPS removal works on a temp copy; the original file is never
                        // written. Any failure keeps the current file and its location data.
                        string uri = MDataStoreUtils.GetStringProperty(blogItem.Item, "URI", "http://sw.nokia.com/MdE");
                        byte[] data = System.IO.File.ReadAllBytes(uri);
                        System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                                                                                new System.IO.MemoryStream(data),
                                                                                System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat | System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile,
                                                                                System.Windows.Media.Imaging.BitmapCacheOption.None);

                        // If the source is a jpeg, we can simply change the meta data.
                        // Otherwise (png), we can't do anything.
                        if (decoder.CodecInfo.FileExtensions.Contains("jpg"))
                        {
                            System.Windows.Media.Imaging.BitmapMetadata meta = decoder.Frames[0].Metadata as System.Windows.Media.Imaging.BitmapMetadata;
                            if (meta != null)
                            {
                                string tempPath = this.GetTempPathForImage(uri);
                                // Copies the file into its own temp folder, overwriting any file
                                // with the same name there.
                                System.IO.File.Copy(uri, tempPath, true);

                                // Remove metadata.
                                using (System.IO.Stream s = System.IO.File.Open(tempPath, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
                                {
                                    System.Windows.Media.Imaging.BitmapDecoder srcDecoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                                        s,
                                        System.Windows.Media.Imaging.BitmapCreateOptions.None,
                                        System.Windows.Media.Imaging.BitmapCacheOption.Default);

                                    // The in-place writer changes the metadata without re-encoding
                                    // the image; TrySave returns false when the new values do not
                                    // fit in the existing metadata space.
                                    System.Windows.Media.Imaging.InPlaceBitmapMetadataWriter writer = srcDecoder.Frames[0].CreateInPlaceBitmapMetadataWriter();

                                    // Retrieving the data is not allowed (for some reason) unless we know that there is data to retrieve (see the NOTE in the
                                    // WIC documentation).
                                    // Zeroing out the longitude and latitude (0, 0) is incorrect since this is a valid position,
                                    // otherwise we could loop thru removing the properties individually :(.
                                    ulong[] rational = { 0, 0, 0 };
                                    // Blanks the GPS reference strings and sets the coordinate
                                    // entries to zeroed rationals instead of deleting them.
                                    writer.SetQuery("/app1/ifd/gps/subifd:{ulong=1}", " ");
                                    writer.SetQuery("/app1/ifd/gps/subifd:{ulong=3}", " ");
                                    writer.SetQuery("/app1/ifd/gps/subifd:{ulong=2}", rational);
                                    writer.SetQuery("/app1/ifd/gps/subifd:{ulong=4}", rational);

                                    if (writer.TrySave())
                                    {
                                        // Only a successful save repoints the item at the copy, so
                                        // ScaleImage and the upload then use the stripped file.
                                        blogItem.Item.Properties["URI", "http://sw.nokia.com/MdE"] = tempPath;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If anything goes wrong (file access, reading, writing) we'll just go ahead with the original file.
                        // I.e. not removing the location info.
                    }
                }

                // Scale images according to user selected size.
                if (account.ImageSize != (int)ELBWeblogScaling.LBScalingOriginal)
                {
                    // Works on whatever file the item's URI now names, including a GPS-stripped
                    // copy.
                    this.ScaleImage((ELBWeblogScaling)account.ImageSize, blogItem.Item);
                }

                postObject.LBObject = blogItem.Item;
                postObject.Thumbnail = thumbnails[count++];
                postObjects.Add(postObject);
            }

            // The account sent with the post carries an original image size, since the account's
            // scaling has already been applied to the items' files above.
            ILBWeblogAccount postAccount = new LBWeblogAccountClass();
     
            postAccount.URL = account.URL;
            postAccount.Username = account.Username;
            postAccount.Password = account.Password;
            postAccount.Title = account.Title;
            postAccount.ImageSize = (int)ELBWeblogScaling.LBScalingOriginal;

            weblogPost.Account = postAccount;
            weblogPost.PostObjects = postObjects;

            // Must be set before ShowProgressDialog, which builds its title from
            // Weblogs[SelectedWeblog].
            this.weblogController.SelectedWeblog = this.PostTo.SelectedIndex;
            if (this.weblogController.postService != null)
            {
                // Without a post service nothing is submitted, but the dialog is still hidden and
                // the progress dialog shown.
                this.weblogController.postService.PostObjects(weblogPost);
            }

            // Hidden rather than closed; the progress handler either closes it or shows it again
            // after an error.
            this.Visibility = Visibility.Collapsed;

            this.ShowProgressDialog();
        }

        /// <summary>
        /// Each call makes a new randomly named folder under the temp path and keeps the original
        /// file name, so a GPS-stripped copy and a scaled copy never collide.
        /// </summary>
        private string GetTempPathForImage(string originalPath)
        {
            // Get a unique temporary path for the image.
            string newPath = System.IO.Path.Combine(NPUIGlobals.TempPath, System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(newPath);
            string imagePath = System.IO.Path.Combine(newPath, System.IO.Path.GetFileName(originalPath));

            return imagePath;
        }

        /// <summary>
        /// Re-encodes a JPEG at a reduced size into a temp file and points the item's URI at it.
        /// Large caps the longest side at 1024 pixels: 3000×2000 becomes 1024×682. Any other
        /// non-original size leaves limit at 0, which makes the longest side exactly 640: 3000×2000
        /// becomes 640×426. Images already within the limit keep their size but are still
        /// re-encoded.
        /// </summary>
        private void ScaleImage(ELBWeblogScaling size, MItems.IMItem item)
        {
            try
            {
                // The modified bitmap's metadata must have abolute positive legths,
                // and valid width and hiegh dimensions otherwise the blog post progress dialog
                // gets stuck at "Uploading item 1 of 1".

                double limit = 0;

                // Any non-Large size keeps limit at 0, and the 640 fallback below is used.
                if (size == ELBWeblogScaling.LBScalingLarge)
                {
                    limit = 1024;
                }

                string uri = MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
                byte[] imageData = System.IO.File.ReadAllBytes(uri);

                System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                                                                        new System.IO.MemoryStream(imageData),
                                                                        System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat | System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile,
                                                                        System.Windows.Media.Imaging.BitmapCacheOption.None);

                // Scaling as only implemented for jpeg images
                if (decoder.CodecInfo.FileExtensions.Contains("jpg"))
                {
                    // The clone is a writable copy, so the pixel dimensions can be set on it
                    // below.
                    System.Windows.Media.Imaging.BitmapMetadata meta = (decoder.Frames[0].Metadata.Clone() as System.Windows.Media.Imaging.BitmapMetadata);
                    System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.ColorContext> color = decoder.Frames[0].ColorContexts;

                    // Save transformed image to temp path.
                    string tempPath = this.GetTempPathForImage(uri);

                    // Compute new image dimension.
                    System.Windows.Media.Imaging.BitmapImage source = new System.Windows.Media.Imaging.BitmapImage();
                    source.BeginInit();
                    source.StreamSource = new System.IO.MemoryStream(imageData);
                    source.EndInit();

                    int newWidth = source.PixelWidth;
                    int newHeight = source.PixelHeight;

                    // The lower limit for width or height of the output.
                    const int postFixSize = 640;

                    // Width decides for landscape images only; square images use the height
                    // branch.
                    if (source.PixelWidth > source.PixelHeight)
                    {
                        if (source.PixelWidth > (limit < 1 ? postFixSize : limit))
                        {
                            // With limit 0 the expression reduces to (w - 640) * 0 + 640 = 640;
                            // with limit 1024 it is 1024. The other side keeps the aspect ratio
                            // and is truncated to an int.
                            newWidth = limit < 1 ? (int)((source.PixelWidth - postFixSize) * limit) + postFixSize : (int)limit;
                            newHeight = (int)((double)source.PixelHeight * ((double)newWidth / (double)source.PixelWidth));
                        }
                    }
                    else
                    {
                        if (source.PixelHeight > (limit < 1 ? postFixSize : limit))
                        {
                            newHeight = limit < 1 ? (int)((source.PixelHeight - postFixSize) * limit) + postFixSize : (int)limit;
                            newWidth = (int)((double)source.PixelWidth * ((double)newHeight / (double)source.PixelHeight));
                        }
                    }

                    // Compute scale.
                    double scalex = (double)newWidth / (double)source.PixelWidth;
                    double scaley = (double)newHeight / (double)source.PixelHeight;

                    // Create resized image.
                    System.Windows.Media.Imaging.TransformedBitmap trans
                        = new System.Windows.Media.Imaging.TransformedBitmap(source, new System.Windows.Media.ScaleTransform(scalex, scaley));
                    // Frozen before being handed to the encoder frame.
                    trans.Freeze();

                    System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();

                    // Must explicitly set the dimesions in metadata - the constructor
                    // for BitmapFrame does not update the dimensions.
                    // 40962: PixelXDimension, Ref http://msdn2.microsoft.com/en-us/library/ms534406.aspx
                    meta.SetQuery("/app1/ifd/{uint=40962}", trans.PixelWidth);

                    // 40963: PixelYDimension, Ref http://msdn2.microsoft.com/en-us/library/ms534406.aspx
                    meta.SetQuery("/app1/ifd/{uint=40963}", trans.PixelHeight);

                    // Keeps the original color contexts along with the adjusted metadata.
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(trans, null, meta, color));

                    using (System.IO.Stream output = System.IO.File.Create(tempPath))
                    {
                        encoder.Save(output);
                    }

                    // Set triple tag.
                    item.Properties["URI", "http://sw.nokia.com/MdE"] = tempPath;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ShowProgressDialog()
        {
            this.progDialog = new NPProgressDialog();
            this.progDialog.IsModal = false;
            // The listener gets the post service, the item count and the initial "connecting"
            // message.
            this.progDialog.SetClient(
                new PostingListener(
                    (LBWeblogPostingServiceClass)this.weblogController.postService,
                    this.TrueCount,
                    NPResources.NPResourceUtilities.GetUIString("dia_pub_webprogress_connecting_string")));

            this.progDialog.ProgressMessage = NPResources.NPResourceUtilities.GetUIString("IDS_MSG_POSTING");
            this.progDialog.BackgroundWorkCompleted += this.progDialog_BackgroundWorkCompleted;
            // Work starts before the title is set and the window is shown.
            this.progDialog.StartWorking();

            this.progDialog.Title = NPResources.NPResourceUtilities.GetUIString("dia_pub_webprogress_dialog_title") + " " + this.weblogController.Weblogs[this.weblogController.SelectedWeblog].Title;

            // Shown non-modal, so the hidden blog dialog stays alive to receive
            // BackgroundWorkCompleted.
            this.progDialog.Show();
        }
#endregion

        private void BlogText_PreviewKeyDown(object sender, RoutedEventArgs e)
        {
            // With text selected, Backspace keeps its normal behavior.
            if (this.BlogText.Selection.Text.Length > 0)
            {
                return;
            }

            // Backspace right after a hyperlink removes the link instead of deleting a character:
            // its text is inserted as plain text at the caret, the caret is moved past it, and the
            // Hyperlink element is removed. Marking the event handled stops the default deletion.
            if (this.BlogText.CaretPosition.GetAdjacentElement(LogicalDirection.Backward) is Hyperlink
             && (e as KeyEventArgs).Key == Key.Back)
            {
                Hyperlink hlink = this.BlogText.CaretPosition.GetAdjacentElement(LogicalDirection.Backward) as Hyperlink;

                string hText = new TextRange(hlink.ContentStart, hlink.ContentEnd).Text;
                this.BlogText.CaretPosition.InsertTextInRun(hText);

                this.BlogText.CaretPosition = hlink.ElementEnd.GetPositionAtOffset(hText.Length + 1);
                (hlink.Parent as Paragraph).Inlines.Remove(hlink);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is dialog content ready.
        /// </summary>
        public bool IsDialogContentReady
        {
            get
            {
                // True only after both async operations have completed without being cancelled.
                return this.BlogPostObjectsReady && this.AccountsReady;
            }
        }

        private bool BlogPostObjectsReady
        {
            get
            {
                return this._blogpostObjectsReady;
            }

            set
            {
                this._blogpostObjectsReady = value;
                // Each setter also raises IsDialogContentReady, because that value is derived from
                // both flags.
                this.OnPropertyChanged("BlogPostObjectsReady");
                this.OnPropertyChanged("IsDialogContentReady");
            }
        }

        private bool AccountsReady
        {
            get
            {
                return this._accountsReady;
            }

            set
            {
                this._accountsReady = value;
                this.OnPropertyChanged("AccountsReady");
                this.OnPropertyChanged("IsDialogContentReady");
            }
        }

        #region EventHandlers
        private void weblogController_CreateNPBlogPostObjectsCompleted(object sender, NPWeblogController.CreateNPBlogPostObjectsCompletedEventArgs e)
        {
            // The controller is shared, so events from other callers' operations fail this check
            // and are ignored.
            if (e.UserState as string == this._asyncNPBlogPostCreateId)
            {
                this.weblogController.CreateNPBlogPostObjectsCompleted -= this.weblogController_CreateNPBlogPostObjectsCompleted;
                this.weblogController.CreateNPBlogPostObjectsProgress -= this.weblogController_CreateNPBlogPostObjectsProgress;

                if (!e.Cancelled)
                {
                    // A cancelled run keeps the dialog not ready; the handlers are detached either
                    // way.
                    this.BlogPostObjectsReady = true;
                }
            }
        }

        private void weblogController_CreateNPBlogPostObjectsProgress(NPWeblogController.CreateNPBlogPostObjectsProgressEventArgs e)
        {
            if (e.UserState as string == this._asyncNPBlogPostCreateId)
            {
                // Each created object is added as it arrives, so the preview list fills in while
                // creation is still running.
                this.items.Add(e.BlogPostObject);
            }
        }

        private void weblogController_RefreshAccountsCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.UserState as string == this._asyncRefreshAccountId)
            {
                this.weblogController.RefreshAccountsCompleted -= this.weblogController_RefreshAccountsCompleted;

                if (!e.Cancelled)
                {
                    // Replaces the placeholder list; PostTo then selects the controller's current
                    // weblog.
                    this.weblogs = this.weblogController.Weblogs;
                    this.PostTo.DataContext = this.weblogs;
                    this.PostTo.SelectedIndex = this.weblogController.GetSelectedWeblogIndex();
                    this.PostTo.IsEnabled = true;
                    this.AccountsReady = true;
                }
            }
        }

        private void progDialog_BackgroundWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On an error or cancel, the user is told and the blog dialog is shown again for
            // another attempt; sent stays true, so a later close does not prompt.
            if (e.Error != null || e.Cancelled)
            {
                this.progDialog.BackgroundWorkCompleted -= this.progDialog_BackgroundWorkCompleted;
                this.progDialog = null;

                NPMessageBox.Show(NPUIGlobals.MainWindow,
                    NPResources.NPResourceUtilities.GetUIString("dia_pub_posttoweb_error"),
                    NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                    ENPMessageBoxIcon.IconAlert);
                this.Visibility = Visibility.Visible;
            }
            else
            {
                // On success the dialog closes without a prompt because sent is true.
                this.Close();
            }

            // move input focus to main window.
            // in a multi-monitor environment with different dpi for 
            //  each monitor, the click event that invoked the upload
            //  workflow remains on the stack. Once the click event exits,
            //  the focus is being relinquished.  Therefore we need to
            //  bring the main window into focus to prevent the main window 
            //  from relinquishing the focus back to the desktop
            NPUIGlobals.MainWindow.Activate();
        }
        #endregion
    }
}
