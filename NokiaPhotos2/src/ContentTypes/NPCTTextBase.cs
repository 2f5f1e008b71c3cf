using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.IO;
using System.ComponentModel;

using Nokia.MPlatform.MItems;

using LBContentTypeLib;
using NPCOMUtilityObjectsLib;
using Nokia.NokiaPhotos.NPResources;
using LBResourceLib;
using LBContentTypeUILib;

using Nokia.NokiaPhotos.ContentTypes;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;

namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Base for text type of CTs (Note, Memo, Rich Note) so that they could share the repeated code
    /// </summary>
    public class NPCTTextBase : UserControl, INPContentType, INotifyPropertyChanged
    {
        //properties from the interface
        protected ELBDisplayMode _dispMode;
        protected IMItem _thumbnail;
        protected IMItem _item;
        protected INPConnectionInfo _connectionInfo;
        protected ILBResourceLoader _resourceLoader;
        protected LBCTResourceClass _resource;
        protected int validation;

        //CT's good/bad config
        private static ELBCTCapability[] _arSupportedCap = new ELBCTCapability[] {
            ELBCTCapability.VariableSize,
            ELBCTCapability.ShowFullDescriptionInDetail,
        };

        /// <summary>
        /// Starts as an empty string rather than null, so readers see text before any item is set.
        /// </summary>
        private string _ctText = "";
        /// <summary>
        /// The string of memo/note/rich note text.
        /// </summary>
        public string CTText
        {
            get { return _ctText; }
            set
            {
                // The old value is kept so the routed event can carry both values. Assigning the
                // same text still raises both notifications.
                string oldValue = _ctText;
                _ctText = value;
                // The binding notification goes out before the bubbling routed event, so bound UI
                // has already updated when routed handlers run.
                OnPropertyChanged("CTText");

                OnCTTextChanged(oldValue, _ctText);
            }
        }

        /// <summary>
        /// Identifies the CTTextChanged routed event.
        /// </summary>
        public static readonly RoutedEvent CTTextChangedEvent =
            EventManager.RegisterRoutedEvent(
            "CTTextChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<String>),
            typeof(NPCTTextBase));

        /// <summary>
        /// CTTextChanged event handler
        /// </summary>
        public event RoutedPropertyChangedEventHandler<string> CTTextChanged
        {
            add { this.AddHandler(NPCTTextBase.CTTextChangedEvent, value); }
            remove { this.RemoveHandler(NPCTTextBase.CTTextChangedEvent, value); }
        }

        /// <summary>
        /// Raises the CTTextChanged event.
        /// </summary>
        /// <param name="oldValue">Old CTText value</param>
        /// <param name="newValue">New CTText value</param>
        protected virtual void OnCTTextChanged(string oldValue, string newValue)
        {
            RoutedPropertyChangedEventArgs<string> e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            e.RoutedEvent = NPCTTextBase.CTTextChangedEvent;
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public NPCTTextBase()
        {

        }

        #region INPContentType Members

        /// <summary>
        /// Connection Information
        /// </summary>
        public object ConnectionInfo
        {
            set { this._connectionInfo = (INPConnectionInfo)value; }
        }

        /// <summary>
        /// type name
        /// </summary>
        public virtual string DescriptiveName
        {
            get { return ""; } // CT dependent stuff
        }

        /// <summary>
        /// Display mode
        /// </summary>
        public virtual int DisplayMode
        {
            get
            {
                return (int)this._dispMode;
            }
            set
            {
                this._dispMode = (ELBDisplayMode)value;
            }
        }

        /// <summary>
        /// Clean up content type resources
        /// </summary>
        public virtual void ForceUnload()
        {

        }

        /// <summary>
        /// generate
        /// </summary>
        /// <param name="piEnum">The ImEnum</param>
        /// <param name="nFlags">Flgags</param>
        public virtual void Generate(object piEnum, int nFlags) //throws COMException
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Importable Extentions
        /// </summary>
        /// <param name="varSupportedExtensions">Extentions</param>
        /// <returns></returns>
        public virtual object ImportableExtensions(object varSupportedExtensions)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Keywords
        /// </summary>
        public virtual object Keywords
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }


        /// <summary>
        /// the mitem
        /// </summary>
        public virtual object MItem
        {
            get
            {
                return this._item;
            }
            // Setting the item fills CTText straight away. The cast throws if the value is not an
            // IMItem.
            set
            {
                this._item = (IMItem)value;
                SetTextProp();
            }
        }

        /// <summary>
        /// Populate Meta Data - never gets called
        /// </summary>
        /// <param name="nFlags">flags</param>
        /// <returns></returns>
        public virtual object PopulateMetaData(int nFlags)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// QueryCapability
        /// </summary>
        /// <param name="cap">cap</param>
        /// <returns>Whether have this cap</returns>
        public virtual bool QueryCapability(int cap)
        {
            // Subclasses can pass their own array to the protected overload to widen or narrow the
            // capability set.
            return QueryCapability(cap, _arSupportedCap);
        }

        /// <summary>
        /// return this CTs resourches
        /// </summary>
        public virtual object Resource
        {
            get
            {
                // Built once, on first use; this reads _resourceLoader, so ResourceLoader must be
                // set before Resource is first read.
                if (_resource == null)
                {
                    _resource = new LBCTResourceClass();
                    _resource.ResourceID = 0;
                    _resource.set_Icons(2, _resourceLoader.GetImagePath(13));
                    _resource.IconPlacement = 3;
                }
                return _resource;
            }
        }

        /// <summary>
        /// ResourceLoader
        /// </summary>
        public object ResourceLoader
        {
            set
            {
                this._resourceLoader = (ILBResourceLoader)value;
            }
        }

        /// <summary>
        /// The thumbnail. Not used for now.
        /// </summary>
        public virtual object Thumbnail
        {
            set
            {
                this._thumbnail = (IMItem)value;
            }
        }

        /// <summary>
        /// Type name of this CT: "textbase"
        /// </summary>
        public virtual string TypeName
        {
            get { return "textbase"; } /// should be different for the memo/note type of CTs;
        }

        /// <summary>
        /// To check whether the CT files are accessible/valid
        /// </summary>
        /// <param name="bRepopulate">Whether to repopulate - not in use</param>
        /// <returns></returns>
        public virtual int ValidateObject(bool bRepopulate)
        {
            return this.validation;
        }
        #endregion

        /// <summary>
        /// Check to see if the given property (cap) is there in the CT
        /// </summary>
        /// <param name="cap">int value to check against as a cap</param>
        /// <param name="arCap"> ELBCTCapability that has all the good and bad features supported by the CT</param>
        /// <returns></returns>
        protected bool QueryCapability(int cap, ELBCTCapability[] arCap)
        {
            for (int i = 0; i < arCap.Length; i++)
            {
                if (Convert.ToInt32(arCap[i]) == cap)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the CT has note's text/contents and return it.
        /// </summary>
        /// <returns>The thumbnail text</returns>
        protected string GetThumbText()
        {
            // Text stored on the thumbnail (type 2) is preferred, so the note file need not be
            // read.
            if (this._thumbnail != null)
            {
                int type = MDataStoreUtils.GetIntProperty(this._thumbnail, "Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail");

                // LBOTLib.LBOT_THEPTYPEBaseTextThumbnail = 2
                if (type == (int)ELBThumbnailType.Text)
                {
                    return MDataStoreUtils.GetStringProperty(this._thumbnail, "Text", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail");
                }
            }

            // Otherwise the whole file at the item's URI is read. File.OpenText throws if that
            // file is missing.
            string uri = MDataStoreUtils.GetStringProperty(this._item, "URI", "http://sw.nokia.com/MdE");
            if (uri.Length > 0)
            {
                using (TextReader reader = File.OpenText(uri))
                {
                    string line = reader.ReadToEnd();
                    return line;
                }
            }
            else
            {
                // An empty URI falls back to localized default text, or to an empty string when no
                // loader is set.
                return _resourceLoader != null ? _resourceLoader.GetUIString("note_default_text") : "";
            }
        }

        /// <summary>
        /// Sets the CTText property with the Note CT's title property
        /// </summary>
        protected virtual void SetTextProp()
        {
            // The cast throws if Title is not a string; a null title is passed on as null.
            CTText = (string)this._item.Properties["Title", "http://sw.nokia.com/MdE"];
        }
        #region [ INotifyPropertyChanged members ]
        /// <summary>
        /// Implements the event handler of the INotifyPropertyChanged interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            // The handler is read twice, so this expects to be called on the UI thread, where
            // nobody unsubscribes in between.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
