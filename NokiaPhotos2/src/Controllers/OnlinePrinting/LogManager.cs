/*
 * Loads past print orders from XML log files and exposes them to data binding through change
 * notifications. The LogManager constructor scans an OpLog folder derived from the per-user local
 * application data path. ProcessLogFile parses each file into a PreviousOrder with its LogItems,
 * and AddPreviousOrder stores it. The first order stored becomes the selection, and setting
 * SelectedOrderDate later picks the order with that date. A LogItem whose original file still
 * exists gets a rotated temp copy as the URL used for display. Country is a plain holder of names,
 * a locale code and a provider list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MDataStore;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    /// <summary>
    /// All strings start empty and the provider list starts as an empty list, not null.
    /// </summary>
    public class Country
    {
        private string _localname;
        private string _englishname;
        private string _localecode;
        private List<string> _serviceproviders;

        public Country()
        {
            _serviceproviders = new List<string>();
            _localecode = "";
            _localname = "";
            _englishname = "";
        }

        public string LocalName
        {
            get { return _localname; }
            set
            {                
                _localname = value;
            }
        }
        public string EnglishName
        {
            get { return _englishname; }
            set
            {                
                _englishname = value;
            }
        }
        public string LocaleCode
        {
            get { return _localecode; }
            set
            {                
                _localecode = value;
            }
        }
        public List<string> ServiceProviders
        {
            get { return _serviceproviders; }
            set
            {                
                _serviceproviders = value;
            }
        }

    }

    /// <summary>
    /// Every setter raises PropertyChanged under its own name; LogItems has no setter, and adding
    /// to the list raises nothing.
    /// </summary>
    public class PreviousOrder : INotifyPropertyChanged
    {
        private List<LogItem> _logitems;
        
        private string _orderdate;
        private string _total;
        private string _subtotal;
        private string _orderid;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with no subscribers is harmless because of the null check; the other classes
        /// here use the same pattern.
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public PreviousOrder()
        {
            _logitems = new List<LogItem>();
            _orderdate = "";
            _total = "";
            _subtotal = "";
            _orderid = "";
        }

        public List<LogItem> LogItems
        {
            get
            {
                return _logitems;
            }
        }

        public string SubTotal
        {
            get { return _subtotal; }
            set
            {                
                _subtotal = value;
                OnPropertyChanged("SubTotal");
            }
        }
        public string OrderId
        {
            get { return _orderid; }
            set
            {                
                _orderid = value;
                OnPropertyChanged("OrderId");
            }
        }
        public string Total
        {
            get { return _total; }
            set
            {                
                _total = value;
                OnPropertyChanged("Total");
            }
        }
        public string OrderDate
        {
            get { return _orderdate; }
            set
            {                
                _orderdate = value;
                OnPropertyChanged("OrderDate");
            }
        }
    }

    public class LogManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept parallel to _previousorders: the same index refers to the same order, and duplicate
        /// dates are allowed.
        /// </summary>
        private List<string> _previousorderdates;
        private string _selectedorderdate;
        private List<PreviousOrder> _previousorders;
        private PreviousOrder _selectedpreviousorder;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public LogManager()
        {
            _previousorderdates = new List<string>();
            _selectedorderdate = "";
            _previousorders = new List<PreviousOrder>();
            _selectedpreviousorder = null;

            Init();
        }

        /// <summary>
        /// LocalUserAppDataPath ends in a folder named after the product version; replacing that
        /// text with "OpLog" points at a sibling folder, so logs are shared across versions.
        /// </summary>
        private void Init()
        {
            string foldername = Application.LocalUserAppDataPath;
            foldername = foldername.Replace(Application.ProductVersion, "OpLog");
            if (Directory.Exists(foldername))
            {
                DirectoryInfo di = new DirectoryInfo(foldername);
                // Every file in the folder is tried; one that cannot be parsed is skipped because
                // ProcessLogFile swallows its exceptions.
                foreach (FileInfo fi in di.GetFiles())
                {
                    ProcessLogFile(fi.FullName);
                }
            }

            // Raised again once loading ends so that bindings refresh after all orders are in.
            OnPropertyChanged("PreviousOrders");
            OnPropertyChanged("SelectedOrder");
            OnPropertyChanged("LogItems");
        }

        /// <summary>
        /// Reads an op_order root holding order_info (date, total, subtotal, optional order_id) and
        /// order_items, whose child elements carry attributes copies, quality, size, url and price;
        /// the order is added only at the end, so any exception drops the whole file.
        /// </summary>
        public void ProcessLogFile(string strFileName)
        {
            try
            {
                PreviousOrder order = new PreviousOrder();
                XmlDocument doc = new XmlDocument();
                doc.Load(strFileName);

                XmlNode op_order_node = Helper.GetChildNode(doc, "op_order", true);

                XmlNode order_info_node = Helper.GetChildNode(op_order_node, "order_info", true);
                order.OrderDate = Helper.GetChildNode(order_info_node, "date", true).InnerText;
                order.Total = Helper.GetChildNode(order_info_node, "total", true).InnerText;
                order.SubTotal = Helper.GetChildNode(order_info_node, "subtotal", true).InnerText;
                XmlNode orderidnode = Helper.GetChildNode(order_info_node, "order_id", false);
                if (orderidnode != null)
                {
                    order.OrderId = orderidnode.InnerText;
                }
                
                XmlNode order_items_node = Helper.GetChildNode(op_order_node, "order_items", true);
                for (int i = 0; i < order_items_node.ChildNodes.Count; i++)
                {
                    XmlNode item_node = order_items_node.ChildNodes[i];
                    LogItem item = new LogItem();
                    item.Copies = Helper.GetAttributeAsString(item_node, "copies", "");
                    item.Quality = Helper.GetAttributeAsString(item_node, "quality", "");
                    item.Size = Helper.GetAttributeAsString(item_node, "size", "");
                    // Setting OriginalUrl also sets BadUrl, so this has to come before the check
                    // below; an empty or malformed path makes the FileInfo constructor throw and
                    // drops the order.
                    item.OriginalUrl = Helper.GetAttributeAsString(item_node, "url", "");
                    item.Price = Helper.GetAttributeAsString(item_node, "price", "");
                    
                    if (!item.BadUrl)
                    {
                        // The file is rotated by 0 into a temp folder, and the result is looked up
                        // by the original URL; a missing key throws KeyNotFoundException, and
                        // items with a bad URL keep Url empty.
                        NPRotationController rc = new NPRotationController(MDataStoreUtils.DataStore);
                        List<string> urls = new List<string>();
                        urls.Add(item.OriginalUrl);
                        Dictionary<string, string> rotatedurls = rc.RotateToTempFolder(urls, 0);
                        item.Url = rotatedurls[item.OriginalUrl];
                    }
                   
                    order.LogItems.Add(item);
                }
                AddPreviousOrder(order);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The first order added becomes the selection; orders keep the order in which the files
        /// were enumerated.
        /// </summary>
        private void AddPreviousOrder(PreviousOrder order)
        {
            if (_selectedpreviousorder == null)
            {
                _selectedpreviousorder = order;
                _selectedorderdate = order.OrderDate;

                OnPropertyChanged("SelectedPreviousOrder");
                OnPropertyChanged("SelectedOrderDate");
            }

            _previousorders.Add(order);
            _previousorderdates.Add(order.OrderDate);

            OnPropertyChanged("PreviousOrders");
            OnPropertyChanged("PreviousOrderDates");

        }

        public List<string> PreviousOrderDates
        {
            get
            {
                return _previousorderdates;
            }
        }
        /// <summary>
        /// Scans every order; if several share the date, the last one wins and events fire for each
        /// match, and if none matches, the old selection stays while the date changes.
        /// </summary>
        public string SelectedOrderDate
        {
            get { return _selectedorderdate; }
            set
            {
                _selectedorderdate = value;

                foreach (PreviousOrder p in _previousorders)
                {
                    if (p.OrderDate == _selectedorderdate)
                    {
                        _selectedpreviousorder = p;
                        OnPropertyChanged("SelectedPreviousOrder");
                        OnPropertyChanged("LogItems");
                    }
                }
                
                
                OnPropertyChanged("SelectedOrderDate");                
            }
        }
        public List<PreviousOrder> PreviousOrders
        {
            get
            {
                return _previousorders;
            }
        }
        public PreviousOrder SelectedPreviousOrder
        {
            get
            {
                return _selectedpreviousorder;
            }
        }
    }

    /// <summary>
    /// Starts with BadUrl true, so an item counts as bad until OriginalUrl is set to the path of an
    /// existing file.
    /// </summary>
    public class LogItem : INotifyPropertyChanged
    {
        private string _url;
        private string _originalurl;
        private string _copies;
        private string _size;
        private string _quality;
        private string _price;
        private bool _badurl;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        public LogItem()
        {
            _url = "";
            _originalurl = "";
            _copies = "";
            _size = "";
            _quality = "";
            _price = "";
            _badurl = true;
        }
        public string OriginalUrl
        {
            get { return _originalurl; }
            set
            {                
                _originalurl = value;
                FileInfo fi = new FileInfo(_originalurl);
                _badurl = !fi.Exists;
                OnPropertyChanged("OriginalUrl");
            }
        }
        /// <summary>
        /// Read-only; it changes only when OriginalUrl is set.
        /// </summary>
        public bool BadUrl
        {
            get { return _badurl; }
        }
        public string Url
        {
            get { return _url; }
            set
            {                
                _url = value;
                OnPropertyChanged("Url");
            }
        }
        public string Copies
        {
            get { return _copies; }
            set
            {                
                _copies = value;
                OnPropertyChanged("Copies");
            }
        }
        public string Size
        {
            get { return _size; }
            set
            {                
                _size = value;
                OnPropertyChanged("Size");
            }
        }
        public string Quality
        {
            get { return _quality; }
            set
            {                
                _quality = value;
                OnPropertyChanged("Quality");
            }
        }
        public string Price
        {
            get { return _price; }
            set
            {                
                _price = value;
                OnPropertyChanged("Price");
            }
        }
    }
}
