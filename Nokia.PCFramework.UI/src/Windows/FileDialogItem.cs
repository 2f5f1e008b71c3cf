/*
 * Holds the rows of a file dialog list. FileDialogItem carries an entry's name, type, size text,
 * modified date, icon, thumbnail, tag and context menu. FileDialogItemCol builds these items from
 * directories, files or caller-given values. The collection derives from BeginInvokeOC, an
 * ObservableCollection that applies each insert, set, remove, move and clear on the dispatcher it
 * was given. Calls from other threads are queued and return before the change takes effect. File
 * type names are read from the registry under HKEY_CLASSES_ROOT.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Nokia.PCFramework.UI.Windows
{
#pragma warning disable 1591

    /// <summary>
    /// One list row. Only ItemName is a dependency property; the other values are plain fields that
    /// raise no change notification.
    /// </summary>
    internal class FileDialogItem : FrameworkElement
    {

        private ContextMenu m_itemMenu = null;       //Right click menu

        private int m_iItemSize = 0;
        /// <summary>
        /// Starts as the folder label, but the constructor always overwrites it with the type that
        /// is passed in.
        /// </summary>
        private string m_strItemType = Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE_FOLDER;
        private string m_strItemSize = "";

        private ImageSource m_strIconName = null;
        private ImageSource m_strThumbnailImage = null;
        private string m_strTag = null;

        private string m_strDateModified = "";

        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(FileDialogItem), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// size is a byte count as decimal text. An empty or null size leaves the size text empty
        /// and the numeric size at 0.
        /// </summary>
        public FileDialogItem(string name, string size, string type, ImageSource icon, ImageSource strThumbnail, string strModifiedDate, string TagVal, ContextMenu menu)
        {
            ItemName = name;
            m_strItemType = type;
            m_strDateModified = strModifiedDate;
            m_strIconName = icon;
            m_strThumbnailImage = strThumbnail;
            m_strTag = TagVal;
            Menu = menu;

            if (!String.IsNullOrEmpty(size))
            {
                // long.Parse throws on text that is not a number, so callers must pass digits or
                // an empty string.
                long lSize = long.Parse(size);
                // Integer division: 2048 bytes shows "2" plus the KB label, and anything under
                // 1024 bytes shows 0.
                ItemSize = (lSize / 1024).ToString() + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_SIZE_KB;
                // The value is capped at int.MaxValue so that files of 2 GB or more do not
                // overflow the cast.
                ItemSizeInt = (int)Math.Min(lSize, int.MaxValue);
            }
        }

        public string ItemName
        {
            get
            {
                // Blocks the caller until the read has run on this element's dispatcher at
                // Background priority. The trailing argument is handed to the delegate, which does
                // not use it.
                return (string)Dispatcher.Invoke(DispatcherPriority.Background,
                        new DispatcherOperationCallback(delegate(object arg)
                        {
                            return GetValue(ItemNameProperty);
                        }),
                    ItemNameProperty);
            }

            set
            {
                // Only queues the write at Background priority and returns at once. The property
                // changes when the dispatcher reaches the queued item.
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new System.Threading.SendOrPostCallback(delegate(object arg)
                    {
                        SetValue(ItemNameProperty, arg);
                    }),
                    value);
            }
        }

        public ContextMenu Menu
        {
            get
            {
                return m_itemMenu;
            }
            set
            {
                m_itemMenu = value;
            }
        }

        public string ItemType
        {
            get
            {
                return m_strItemType;
            }
            set
            {
                m_strItemType = value;
            }
        }
        public int ItemSizeInt
        {
            get
            {
                return m_iItemSize;
            }
            set
            {
                m_iItemSize = value;
            }
        }
        public string ItemSize
        {
            get
            {
                return m_strItemSize;
            }
            set
            {
                m_strItemSize = value;
            }
        }

        public ImageSource IconName
        {
            get
            {
                return m_strIconName;
            }
            set
            {
                m_strIconName = value;
            }
        }

        public ImageSource ThumbnailImage
        {
            get
            {
                return m_strThumbnailImage;
            }
            set
            {
                m_strThumbnailImage = value;
            }
        }

        public string DateModified
        {
            get
            {
                return m_strDateModified;
            }
            set
            {
                m_strDateModified = value;
            }
        }

        public string TagName
        {
            get
            {
                return m_strTag;
            }
            set
            {
                m_strTag = value;
            }
        }
    }

    /// <summary>
    /// An ObservableCollection whose mutators run only on the given dispatcher's thread. Off that
    /// thread, each override queues itself at Send priority and returns. The change and its
    /// CollectionChanged event then happen on the UI thread.
    /// </summary>
    internal class BeginInvokeOC<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private object m_sync;
        internal object SyncRoot
        {
            get
            {
                return m_sync;
            }
        }

        private Dispatcher dispatcherUIThread = null;

        public BeginInvokeOC(Dispatcher dispatcher)
        {
            // The dispatcher must not be null, because every mutator calls CheckAccess on it.
            this.dispatcherUIThread = dispatcher;
            m_sync = new object();
        }

        protected override void SetItem(int index, T item)
        {
            if (dispatcherUIThread.CheckAccess())
            {
                base.SetItem(index, item);
                return;
            }

            // Queues this same method again. On the dispatcher thread CheckAccess passes and the
            // base call runs. The index is used as it stands when the queued call runs.
            dispatcherUIThread.BeginInvoke(DispatcherPriority.Send, new SetItemCallback(this.SetItem), index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (dispatcherUIThread.CheckAccess())
            {
                base.RemoveItem(index);
                return;
            }

            dispatcherUIThread.BeginInvoke(DispatcherPriority.Send, new RemoveItemCallback(this.RemoveItem), index);
        }

        protected override void ClearItems()
        {
            if (dispatcherUIThread.CheckAccess())
            {
                base.ClearItems();
                return;
            }

            dispatcherUIThread.BeginInvoke(DispatcherPriority.Send, new ClearItemsCallback(this.ClearItems));
        }

        protected override void InsertItem(int index, T item)
        {
            if (dispatcherUIThread.CheckAccess())
            {
                base.InsertItem(index, item);
                return;
            }

            dispatcherUIThread.BeginInvoke(DispatcherPriority.Send, new InsertItemCallback(this.InsertItem), index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (dispatcherUIThread.CheckAccess())
            {
                base.MoveItem(oldIndex, newIndex);
                return;
            }

            dispatcherUIThread.BeginInvoke(DispatcherPriority.Send, new MoveItemCallback(this.MoveItem), oldIndex, newIndex);
        }

        /// <summary>
        /// These delegate types match each override's signature so BeginInvoke can pass the
        /// arguments through.
        /// </summary>
        private delegate void ClearItemsCallback();

        private delegate void InsertItemCallback(int index, T item);

        private delegate void MoveItemCallback(int oldIndex, int newIndex);

        private delegate void RemoveItemCallback(int index);

        private delegate void SetItemCallback(int index, T item);
    }

    /// <summary>
    /// Adds to this collection go through the inherited InsertItem, so they are marshalled to the
    /// UI thread as well.
    /// </summary>
    internal class FileDialogItemCol : BeginInvokeOC<FileDialogItem>
    {
        internal FileDialogItemCol(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        internal void AddFolderItem(DirectoryInfo dir, ImageSource strIcon, ImageSource strThumbnailImage, string strTag, ContextMenu menu)
        {
            // Folders get an empty size and date, so no size text is built.
            this.Add(new FileDialogItem(dir.Name, "", Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE_FOLDER, strIcon, strThumbnailImage, "", "", menu));
        }

        internal void AddFileItem(FileInfo file, ImageSource strIcon,ImageSource strThumbnailImage, string strTag,ContextMenu menu)
        {
            string fType = Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE;

            try
            {
                string extentionName = file.Extension;
                // Two-step lookup: the extension key's default value names a class key, and that
                // key's default value is the readable type name. A missing key yields null, and
                // the next call throws. The empty catch swallows this, leaving the generic file
                // type.
                RegistryKey keyFile = Registry.ClassesRoot.OpenSubKey(extentionName);
                string keyFileType = keyFile.GetValue("") as string;

                keyFile = Registry.ClassesRoot.OpenSubKey(keyFileType);
                fType = keyFile.GetValue("") as string;

                if (String.IsNullOrEmpty(fType))
                {
                    // Example: for "report.txt" with no readable name this gives "TXT" followed by
                    // the file label. Substring(1) drops the leading dot.
                    fType = extentionName.ToUpper().Substring(1)+" "+ Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE;
                }
            }
            catch
            {
            }
            // The byte length is passed as text, and the item constructor turns it into KB.
            this.Add(new FileDialogItem(file.Name, file.Length.ToString(), fType, strIcon, strThumbnailImage, file.LastWriteTime.ToString(), strTag, menu));
        }

        internal void AddCustomItem(string Name, string strType, ImageSource strIcon,ImageSource strThumbnailImage, string strTag,ContextMenu menu)
        {
            this.Add(new FileDialogItem(Name,"",strType, strIcon, strThumbnailImage, "", strTag, menu));
        }

        internal void RemoveAll()
        {
            this.Clear();
        }
    }

#pragma warning restore 1591
}
