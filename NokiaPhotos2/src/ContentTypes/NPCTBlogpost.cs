/*
 * Shows a blog post stored in a .bpf file as a content-type control. Setting MItem reads the file
 * path from the item's URI property. Load then uses a CPcBpfReader to fill in the title, a
 * hyperlink to the post, the body (HTML or text) and a collection of BlogPostObject entries bound
 * to BlogItemView. When the control's Loaded event fires, OnLoaded places the body in a hosted
 * Windows Forms WebBrowser, so the item must be set before the control loads for the body to
 * appear. Links in the hyperlink or the browser are never followed inside the control; http and
 * https targets are started as an external process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.IO;

using MItems = Nokia.MPlatform.MItems;

using System.Windows.Forms.Integration;
using System.Windows.Forms;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Interaction logic for NPCTBlogpost.xaml
    /// </summary>
    public partial class NPCTBlogpost : System.Windows.Controls.UserControl, LBContentTypeLib.INPContentType
    {
        /// <summary>
        /// Capabilities reported by QueryCapability; only emailing is listed.
        /// </summary>
        static private ELBCTCapability[] arSupportedCap = { ELBCTCapability.CanEmail };

        protected IMItem thumbnail;
        protected IMItem item;
        protected NPCOMUtilityObjectsLib.INPConnectionInfo connectionInfo;
        protected LBResourceLib.ILBResourceLoader resourceLoader;
        protected LBContentTypeUILib.ELBDisplayMode dispMode;

        private string postURI;
        private string blogBody;
        private string blogTitle;

        /// <summary>
        /// Result returned by ValidateObject. Load sets it to 0 once the file exists and to 1 when
        /// the file is missing. It stays 0 if no item has loaded yet.
        /// </summary>
        private int validation;
        
        /// <summary>
        /// Reused across loads and cleared at the start of each body scan, so setting MItem again
        /// does not pile up entries from an earlier post.
        /// </summary>
        private ObservableCollection<BlogPostObject> postObjects = new ObservableCollection<BlogPostObject>();
        public NPCTBlogpost()
        {
            InitializeComponent();

            // Insert code required on object creation below this point.
            this.Loaded+=new RoutedEventHandler(OnLoaded);
        }

        #region INPContentType Members

        public object ConnectionInfo
        {
            set { connectionInfo = (NPCOMUtilityObjectsLib.INPConnectionInfo)value; }
        }

        public string DescriptiveName
        {
            get { return NPResourceUtilities.GetUIString("IDS_LABEL_BLOG_POSTS"); }
        }

        public int DisplayMode
        {
            get { return (int)dispMode; }
            // Stored as the enum and handed back as its integer value, so any int round-trips
            // unchanged.
            set { dispMode = (LBContentTypeUILib.ELBDisplayMode)value; }
        }

        public void ForceUnload()
        {
            // Drops the binding so the view stops showing the collection of image entries.
            BlogItemView.DataContext = null;
        }

        public virtual void Generate(object piEnum, int nFlags)
        {
        }

        public object ImportableExtensions(object varSupportedExtensions)
        {
            return null;
        }

        public object Keywords
        {
            get { return null; }
        }

        public object MItem
        {
            get
            {
                return item;
            }
            set
            {
                item = (IMItem)value;
                // Loading happens synchronously inside the setter. Any exception Load does not
                // catch, which is every exception except FileNotFoundException, reaches the code
                // that set the property.
                Load();
            }
        }

        public object PopulateMetaData(int nFlags)
        {
            return null;
        }

        public bool QueryCapability(int cap)
        {
            // Linear search over the small capability table. Returns true on the first enum value
            // whose integer equals cap.
            for (int i = 0; i < arSupportedCap.Length; i++)
            {
                if ((int)arSupportedCap[i] == cap)
                    return true;
            }

            return false;
        }

        public object Resource
        {
            get { return null; }
        }

        public object ResourceLoader
        {
            set { resourceLoader = (LBResourceLib.ILBResourceLoader)value; }
        }

        public object Thumbnail
        {
            set { }
        }

        public string TypeName
        {
            get { return "blogpost"; }
        }

        public int ValidateObject(bool bRepopulate)
        {
            return validation;
        }
        #endregion

        private void Load()
        {
            
            // The two-part indexer picks the property by name within the given namespace. A null
            // path returns at once and leaves validation and the displayed content as they were.
            string filePath = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];
                        if (filePath == null)
                return;

            try
            {
                // A missing file is turned into FileNotFoundException so that it shares the catch
                // block below, which marks the object invalid.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException();
                }

                validation = 0;

                //load .bpf file
                LegacyManagedLib.CPcBpfReader reader = new LegacyManagedLib.CPcBpfReader();
                reader.Open(filePath);
                postURI = "";
                reader.GetPostURI(ref postURI);
                
                //make the billboard
                Run billboard = new Run((string)item.Properties["Title", "http://sw.nokia.com/MdE"]);
                // Uri's constructor requires postURI to be an absolute URI string.
                Link.NavigateUri = new Uri(postURI);
                Link.Inlines.Clear();
                Link.Inlines.Add(billboard);
                
                //get HTML and set the preview control
                blogBody = "";
                reader.GetBodyHtml(ref blogBody);
                // Falls back to the plain-text body when the post has no HTML. Either way,
                // OnLoaded later shows the result in the browser.
                if(blogBody.Length <= 0)
                    reader.GetBodyText(ref blogBody);                


                //get the title
                blogTitle = "";
                reader.GetPostTitle(ref blogTitle);
                Title.Text = blogTitle;


                //now read the body
                LegacyManagedLib.TBpfError error = LegacyManagedLib.TBpfError.EBpfNoError;
                int bpfItem = 0;
                int bpfGroup = 0;
                
                LegacyManagedLib.THooverFileType type = LegacyManagedLib.THooverFileType.EInvalid;
                int TAG_END = 0x46454F46;
                int TAG_TEXT = 0x746D7469;
                int TAG_IMAGE = 0x696D7469;

                postObjects.Clear();

                // Reads one group per pass, with bpfGroup advancing by one each time. The scan
                // stops when GetType reports the TAG_END tag or returns any error other than
                // EBpfNoError.
                while (bpfItem != TAG_END && error == LegacyManagedLib.TBpfError.EBpfNoError)
                {        
                    //get item's type
                    error = reader.GetType(ref bpfItem, ref type, bpfGroup);

                    //if it is an image, get thumbnail, caption and id
                    if (bpfItem == TAG_IMAGE)
                    {
                        string caption = "";
                        reader.GetCaption(ref caption, bpfGroup);

                     
                        BlogPostObject bpo = new BlogPostObject();
                        bpo.Caption = caption;
                        
                        int length = 0;
                        byte[] arrayBuffer = null;
                        reader.GetImage(ref arrayBuffer, ref length, bpfGroup);
                        
                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        // Decodes the raw image bytes from memory. Only image groups become
                        // entries in postObjects.
                        bmp.StreamSource = new System.IO.MemoryStream(arrayBuffer);
                        bmp.EndInit();
                        bpo.Thumbnail = bmp;

                        postObjects.Add(bpo);
                    } 
                    else if(bpfItem == TAG_TEXT)
                    {
                        string caption = "";
                        reader.GetCaption(ref caption, bpfGroup);
                        BlogPostObject bpo = new BlogPostObject();
                        bpo.Caption = caption;
       
                        string text = "";
                        reader.GetText(ref text, bpfGroup);
                    }
                    
                    ++bpfGroup;
                }

                // Binding happens only after the whole scan succeeds. If an exception is thrown,
                // the view keeps its previous DataContext.
                BlogItemView.DataContext = postObjects;
            }
            catch (FileNotFoundException)
            {
                string message = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                message = message.Replace("<file>", Path.GetFileName(filePath));
                message = message.Replace("<folder>", Path.GetDirectoryName(filePath));
                validation = 1;
            }
        }

        private static bool IsWebUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public void LinkNavigateHandler(object sender, RequestNavigateEventArgs e)
        {
            if (IsWebUri(e.Uri))
                System.Diagnostics.Process.Start(e.Uri.ToString());
            // Marked handled whether or not a process was started, so the Hyperlink never
            // navigates the WPF host itself.
            e.Handled = true;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A new browser and host are built on every Loaded event, and each one replaces the
            // previous child of BrowserBorder.
            WindowsFormsHost wfh = new WindowsFormsHost();
            System.Windows.Forms.WebBrowser wf = new System.Windows.Forms.WebBrowser();
           
            // Takes whatever blogBody holds at this moment. A body loaded after this point does
            // not reach the browser.
            wf.DocumentText = blogBody;

            wf.Navigating += new WebBrowserNavigatingEventHandler(browser_Navigating);
            wf.IsWebBrowserContextMenuEnabled = false;

            wfh.Child = wf;
            BrowserBorder.Child = wfh;
        }


        private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (IsWebUri(e.Url))
                System.Diagnostics.Process.Start(e.Url.AbsoluteUri);
            // Every navigation inside the embedded browser is cancelled, so the preview always
            // keeps the post body. Web links open externally instead.
            e.Cancel = true;
        }

    }

    /// <summary>
    /// Plain holder for one body entry, exposed through properties so that BlogItemView can bind to
    /// Caption and Thumbnail.
    /// </summary>
    public class BlogPostObject
    {
        private BitmapImage thumb;
        /// <summary>
        /// Starts empty rather than null, so a bound caption shows blank text until it is set.
        /// </summary>
        private string caption = "";

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public BitmapImage Thumbnail
        {
            get { return thumb; }
            set { thumb = value; }
        }
    }
}
