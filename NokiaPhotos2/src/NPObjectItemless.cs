/*
 * An NPObject whose values are held in plain fields rather than read from a data-store item. It
 * reports its content type as NPCTWebFeedItem. The constructor creates an in-memory MItemClass
 * with a fresh GUID, so properties such as Link can still be written onto Item. The GUID property
 * ignores that item's GUID.
 */
using System;
using Nokia.MPlatform.MItems;
using System.Windows.Media.Imaging;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.ContentTypes;

namespace Nokia.NokiaPhotos.Data
{
    public class NPObjectItemless : NPObject
    {
        private string _thumbURL = "";
        private string _contentURL = "";
        private string _content = "";
        private string _title = "";
        private string _link = "";

        /// <summary>
        /// Both dates default to the moment the object is constructed, until they are set.
        /// </summary>
        private DateTime _creationDate = DateTime.Now;
        private DateTime _importDate = DateTime.Now;

        public string ThumbURL
        {
            get { return _thumbURL; }
            set { _thumbURL = value; }
        }

        public string ContentURL
        {
             get {return _contentURL;}
            set { _contentURL = value; }
        }

        public string Link
        {
            get { return _link; }
            // Besides storing the value, this writes it into Item's properties, so code that reads
            // the underlying item can see the link.
            set
            {
                _link = value;
                Item.Properties["Link", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"] = _link;
            }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        #region Constructors
        public NPObjectItemless()
        {
            Item = new MItemClass();
            Item.GUID = MDataStoreUtils.NewGUID(); 
        }
        #endregion

        #region NPObject-overrides
        ~NPObjectItemless()
        {
            Item = null;
        }
        /// <summary>
        /// Returns Guid.Empty in braced "B" format rather than Item.GUID, so every instance reports
        /// the same value.
        /// </summary>
        public override string GUID 
        {   
            get {   
                System.Guid gidEmpty = System.Guid.Empty;
                return gidEmpty.ToString("B");
            }
        }

        public override BitmapSource Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value; 
                OnPropertyChanged("Thumbnail");
            }
        }

        public override DateTime CreationDate
        {
            get { return _creationDate; }

            set { _creationDate = value; }
        }

        public override DateTime ImportDate
        {
            get { return _importDate; }

            set { _importDate = value; }
        }

        /// <summary>
        /// Always false, because these objects are not backed by a file.
        /// </summary>
        public override bool FileMissing
        {
            get { return false; }
        }

        public override Type ContentType
        {
            get { return typeof(NPCTWebFeedItem); }
        }

        public override string Title
        {
            get
            {
                return _title;
            }
            // Setting the same value does nothing and raises no event. Values longer than 255
            // characters throw ArgumentOutOfRangeException before any change is made.
            set
            {
                if (value != _title)
                {
                    if (value.Length > 255)
                    {
                        throw new ArgumentOutOfRangeException(String.Format("Maximum lengt of property is {0} characters.", 255));
                    }

                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }
        #endregion
    }
}
