/*
 * Shows the web page that a content item links to, using a Windows Forms web browser hosted inside
 * a WPF user control. Setting MItem builds a fresh browser through Init, reads the item's Link
 * property and navigates to it. ForceUnload tears the browser down through Clear. While a page
 * loads, the Navigating and Navigated handlers switch an application-wide wait cursor on and off
 * and keep the back button in step with the browser history. Content takes markup, wraps it in a
 * body tag, writes it to a randomly named .html file under the temp path and returns that file's
 * URI.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using LBTimelineUILib;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Nokia.NokiaPhotos.ContentTypes
{
    using System;
    using Nokia.NokiaPhotos.Utilities;
    using LBContentTypeLib;
    using MPlatform.MItems;

    public partial class NPCTWebFeedItem : System.Windows.Controls.UserControl, INPContentType, INPCTWebFeedItem
    {
        #region Fields (4)

        private string tempOutputFile = "";
        private System.Windows.Forms.WebBrowser browser;
        private string link = "";
        private int validation;

        #endregion Fields

        #region Constructors (1)

        public NPCTWebFeedItem()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods (29)

        // Private Methods (10) 

        private void Init()
        {
            // Each call creates a new browser and WindowsFormsHost and puts the host into
            // BrowserBorder, because a WinForms control has to be wrapped this way to appear in
            // WPF layout.
            browser = new System.Windows.Forms.WebBrowser();
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = browser;
            this.BrowserBorder.Child = host;
            this.browser.AllowNavigation = true;
            // The context menu is turned off but keyboard shortcuts stay on, and script errors are
            // suppressed so faulty page script raises no dialogs.
            this.browser.IsWebBrowserContextMenuEnabled = false;
            this.browser.WebBrowserShortcutsEnabled = true;
            // Clear detaches these two handlers before disposing, so any handler added here must
            // also be removed there.
            this.browser.Navigated +=new WebBrowserNavigatedEventHandler(browser_Navigated);
            this.browser.Navigating += new WebBrowserNavigatingEventHandler(browser_Navigating);
            this.browser.ScriptErrorsSuppressed = true;
        }

        private void Clear()
        {
            this.Link = null;
            if(browser != null)
            {
                // Removing a newly created delegate still works, because delegate equality
                // compares target and method, so these lines detach the handlers that Init added.
                this.browser.Navigated -= new WebBrowserNavigatedEventHandler(browser_Navigated);
                this.browser.Navigating -= new WebBrowserNavigatingEventHandler(browser_Navigating);
                browser.Dispose();
            }
            // The field is nulled on this thread so that the queued work below can tell whether
            // MItem created a new browser in the meantime.
            browser = null;
            // The work is queued on the main window's dispatcher and runs later on the UI thread,
            // not inside this call.
            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(delegate
            {
                try
                {
                    // If MItem was set again before this runs, Init has already placed a new host
                    // in the border and browser is non-null, so the new host is left in place.
                    if(browser == null)
                    {
                        this.BrowserBorder.Child = null;
                    }
                    // The cursor is reset here because Navigating may have set the wait cursor,
                    // and a disposed browser will never raise Navigated to clear it.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }catch(Exception ex)
                {
                    // Exceptions are only logged, since nothing above the dispatcher callback
                    // would handle a rethrow.
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
            }));
        }

        ~NPCTWebFeedItem()
        {
            // The browser belongs to the UI thread and may already be finalized here, so it is
            // released through ForceUnload rather than from the finalizer.
        }

        private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // OverrideCursor applies to the whole application until Navigated or Clear sets it
            // back to null.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        private void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            // This is re-read after every navigation, so the button is disabled on the first page
            // loaded.
            this.BrowseBackButton.IsEnabled = this.browser.CanGoBack;
        }

        private void BrowseBackButtonClick(object sender, RoutedEventArgs e)
        {
            // The null check covers clicks that arrive after Clear has disposed the browser.
            if(browser != null && browser.CanGoBack)
            {
                browser.GoBack();
            }
        }

        // End of private methods .

        // Public Methods (19) 

        public object ConnectionInfo
        {
            set { return; }
        }
        public string DescriptiveName
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public int DisplayMode
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public void ForceUnload()
        {
            Clear();
        }

        public Object ImportableExtensions(Object varSupportedExtensions)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public Object Keywords
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public Object MItem
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
            set
            {
                // Init must run first, because Navigate needs the browser. The value must be an
                // IMItem whose Properties is an IMEnumProperty, or the casts throw
                // InvalidCastException.
                Init();
                // The Link value is looked up by property name together with a namespace string.
                this.Link = (string)((IMEnumProperty)((IMItem)value).Properties)["Link","http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                this.browser.Navigate(this.Link);
            }
        }

        public object PopulateMetaData(int nFlags)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool QueryCapability(int cap)
        {
            // Reports no capability for any value of cap.
            return false;
        }

        public object Resource
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public object ResourceLoader
        {
            set { return; }
        }

        public object Thumbnail
        {
            set
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public delegate void NoParamDelegate();

        public string TypeName
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Returns the stored validation value whatever bRepopulate is.
        /// </summary>
        public int ValidateObject(bool bRepopulate)
        {
            return validation;
        }

        #endregion Methods

        #region Properties (2)

        /// <summary>
        /// Gets or sets Link
        /// </summary>
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
            }
        }

        /// <summary>
        /// Content body of the web browser (used to generate HTML from XML)
        /// </summary>
        public string Content
        {
            get
            {
                return new System.Uri(tempOutputFile).AbsoluteUri;
            }
            set
            {
                // The wrapper lets the page body scroll when the content overflows.
                value = "<body scroll=\"auto\">" + value + "</body>";
                // A random file name under TempPath, with ".html" added. TempPath must end with a
                // separator because no separator is added.
                tempOutputFile = NPUIGlobals.TempPath + System.IO.Path.GetFileName(System.IO.Path.GetRandomFileName()) + ".html";
                // Each set writes a new file and replaces tempOutputFile, so the getter always
                // returns the most recently written file.
                StreamWriter stream = File.CreateText(tempOutputFile);
                stream.Write(value);
                stream.Close();              
            }
        }

        #endregion Properties
    }
}
