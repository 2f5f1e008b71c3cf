/*
 * Runs the express print ordering flow for a set of image files. MakeNewPrintOrder shows a
 * progress note and, on a BackgroundWorker, creates the online printing controller and the Order.
 * When that work ends, the print window is shown or a network error is reported. After a provider
 * is chosen, the images are copied into a list of print items whose price changes update
 * OrderPrice. OpenOrder then submits the items and ProcessOrder completes the order, and both
 * record the outcome in the thanks tab. The controller and the order are created once and reused
 * by later calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;
using System.ComponentModel;
using System.Windows.Input;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Net.NetworkInformation;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Windows.Automation;

namespace Nokia.NokiaPhotos.XpressPrint
{
    public class XpressPrintController : INotifyPropertyChanged, INPCancelInterface
    {
        /// <summary>
        /// Items shown in the print list; ImagesToPrint creates the collection on first access.
        /// </summary>
        ObservableCollection<XPressPrintObject> _images2Print = null;
        OnlinePrintingController _ctrl = null;
        ServerResponse _lastresponse = null;
        XpressPrintWindow _wnd = null;
        Order _order = null;
        List<string> _files2order = null;

        bool _isclosed = false;
        bool _isdone = false;

        Window _window = null;

        /// <summary>
        /// Set by CancelOperation and checked by BackgroundInit between creating the controller and
        /// creating the order.
        /// </summary>
        bool _cancelInit = false;
        /// <summary>
        /// Set on the worker thread and read in BackgroundInitDone to tell whether to show the
        /// window or report an error.
        /// </summary>
        bool _initFailed = false;

        NPProgressNote _note = null;

        /// <summary>
        /// Setting each column to its measured width and then back to NaN (automatic) makes it size
        /// itself again to its current content.
        /// </summary>
        public void RefreshColumnSizes()
        {
            _wnd.ColumnPaperType.Width = _wnd.ColumnPaperType.ActualWidth;
            _wnd.ColumnPaperType.Width = double.NaN;
            _wnd.ColumnPrintSizes.Width = _wnd.ColumnPrintSizes.ActualWidth;
            _wnd.ColumnPrintSizes.Width = double.NaN;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The controller is passed to the progress note as the cancel target. The file list is
        /// copied so that later changes to the caller's list do not affect the order.
        /// </summary>
        public void MakeNewPrintOrder(List<string> filesToOrder)
        {
            _cancelInit = false;
            _initFailed = false;

            if (_wnd == null)
            {
                _wnd = new XpressPrintWindow(this);
            }

            _note = NPProgressNote.ShowWithoutFade(this, NPResourceUtilities.GetUIString("IDS_OP_CONNECTING_TO_SERVER"));

            _files2order = new List<string>(filesToOrder);

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.DoWork += new DoWorkEventHandler(BackgroundInit);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundInitDone);
            worker.RunWorkerAsync(new object[]{});
        }

        private void BackgroundInitDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // The note is closed whatever the outcome, before the window or an error message is
            // shown.
            _note.CloseDialog();

            // The window is shown only when the background work did not flag a failure, throw or
            // get cancelled.
            if (_initFailed == false && e.Error == null && e.Cancelled == false )
            {
                _wnd.Show();
            }
            else
            {
                // Checked in order: no network adapter available, or the provider list reported
                // NoConnection, gives the no-network message; ServerNotResponding gives the
                // connection-failed message; a cancelled download shows no message.
                if (NetworkInterface.GetIsNetworkAvailable() == false || (Order != null && Order.ProviderTab.ServiceProviderManager.Problem == Problem.NoConnection))
                {
                    NPMessageBox.Show(NPUIGlobals.MainWindow, NPResourceUtilities.GetUIString("IDS_NO_NETWORK"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.OK);
                    NPUIGlobals.XpressPrintController = null;
                    IsClosed = true;
                }
                else if (Order != null && Order.ProviderTab.ServiceProviderManager.Problem == Problem.ServerNotResponding)
                {
                    NPMessageBox.Show(NPUIGlobals.MainWindow, NPResourceUtilities.GetUIString("IDS_OP_CONNECTION_FAILED"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.OK);
                    NPUIGlobals.XpressPrintController = null;
                    IsClosed = true;
                }
                // On every failure path the global controller reference and the window are
                // dropped, so the next MakeNewPrintOrder builds a new window.
                NPUIGlobals.XpressPrintController = null;
                _wnd = null;
            }
            // An exception thrown in BackgroundInit reaches this handler through e.Error, and is
            // passed on here after the failure messages.
            if (e.Error != null)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(e.Error);
            }

        }

        /// <summary>
        /// Runs on the worker thread. Each object is created and initialised only when its field is
        /// null, so a second order reuses both.
        /// </summary>
        private void BackgroundInit(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (_ctrl == null)
                {
                    _ctrl = new Nokia.NokiaPhotos.Controllers.OnlinePrinting.OnlinePrintingController();
                    _ctrl.Init();
                }
                if (_cancelInit)
                {
                    // Setting e.Cancel makes e.Cancelled true in BackgroundInitDone.
                    e.Cancel = true;
                    _initFailed = true;
                    return;
                }
                if (_order == null)
                {
                    _order = new Order(this);
                    _order.Init();
                    // Any provider list problem, including Cancelled, marks initialisation as
                    // failed even though the Order was created.
                    if (_order.ProviderTab.ServiceProviderManager.Problem != Problem.None)
                    {
                        _initFailed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _initFailed = true;
                throw ex;
            }
        }

        /// <summary>
        /// Besides setting the flag, it passes the cancel request on to the order, which may be in
        /// the middle of its own Init.
        /// </summary>
        public void CancelOperation()
        {
            _cancelInit = true;
            if (_order != null)
            {
                _order.CancelInit();
            }
        }

        /// <summary>
        /// Only a change to an item's PriceAsText triggers an update of the order total.
        /// </summary>
        void obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PriceAsText")
            {
                OnPropertyChanged("OrderPrice");
            }
        }

        /// <summary>
        /// Returns false and shows a message when no provider is chosen or the server refuses it.
        /// On success it copies the rotated images into a new print list.
        /// </summary>
        public bool SelectServiceProvider()
        {
            if (Order.ProviderTab.ServiceProviderManager.SelectedProvider == null || 
                Order.ProviderTab.ServiceProviderManager.SelectedProvider == "")
            {
                NPMessageBox.Show(Window, NPResourceUtilities.GetUIString("IDS_OP_PROVIDER_NOT_SELECTED"), NPResourceUtilities.GetUIString("IDS_ERROR"), 
                    ENPMessageBoxIcon.IconAlert);
                return false;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            ServiceProvider sp = Order.ProviderTab.ServiceProviderManager.GetSelectedServiceProvider();
            Country c = Order.ProviderTab.ServiceProviderManager.GetSelectedCountry();
            ServerResponse sr = _ctrl.SelectServiceProvider(sp, c);
            Mouse.OverrideCursor = null;

            if (sr.Success == false)
            {
                string tmp = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                // The server's text is appended only when it adds something beyond the generic
                // problem text.
                if (sr.MessageToUser != "" && sr.MessageToUser != tmp)
                {
                    NPMessageBox.Show(Window, NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING") + "\n" + sr.MessageToUser, 
                        NPResourceUtilities.GetUIString("IDS_ERROR"), ENPMessageBoxIcon.IconAlert);
                }
                else
                {
                    NPMessageBox.Show(Window, NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING"), NPResourceUtilities.GetUIString("IDS_ERROR"), 
                        ENPMessageBoxIcon.IconAlert);
                }
                return false;
            }
            // A successful response can still carry a message, which is shown as information.
            if (sr.MessageToUser != "")
            {
                NPMessageBox.Show(Window, sr.MessageToUser, NPResourceUtilities.GetUIString("IDS_OP_NOKIA_EXPRESSPRINT"), ENPMessageBoxIcon.IconExclamation);
            }
            NPRotationController rotCtrl = new Controllers.NPRotationController(NPUIGlobals.CurrentView.GetDS());
            // Files missing from the returned dictionary are left out of the print list below;
            // each item keeps the rotated copy as its source and the original path.
            Dictionary<string, string> files = rotCtrl.RotateToTempFolder(_files2order, 0);
            ImagesToPrint.Clear();
            foreach (string f in _files2order)
            {
                if (files.ContainsKey(f))
                {
                    XPressPrintObject p = new XPressPrintObject(files[f], f, this);
                    p.PropertyChanged += new PropertyChangedEventHandler(obj_PropertyChanged);
                    ImagesToPrint.Add(p);
                }
            }
            OnPropertyChanged("OrderPrice");
            return true;
        }

        /// <summary>
        /// Returns the file path of the first data store item with this GUID. It returns null when
        /// there is no item, when the item has a type other than image/jpeg, or when its URI is not
        /// an existing file; an item with no type is accepted.
        /// </summary>
        public string GuidToUrl(string strGuid)
        {
            // The GUID is placed between double quotes in the query, so a GUID containing a quote
            // is rejected.
            if (strGuid != null && strGuid.IndexOf('"') >= 0)
            {
                return null;
            }

            string queryStr = "Item.GUID = \"" + strGuid + "\"";
            Nokia.MPlatform.MItems.MEnum items = MDataStoreUtils.DataStore.Get("Item", queryStr, "");
            if (items.Count == 0)
            {
                return null;
            }
            Nokia.MPlatform.MItems.IMItem item = (Nokia.MPlatform.MItems.IMItem)items[0];
            if (item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
            {
                string type = item.Properties["ItemType", "http://sw.nokia.com/MdE"].ToString();
                if (type != "image/jpeg")
                {
                    return null;
                }
            }
            if (item.Properties.KeyExists("URI", "http://sw.nokia.com/MdE"))
            {
                string strUri = item.Properties["URI", "http://sw.nokia.com/MdE"].ToString();
                FileInfo fi = new FileInfo(strUri);
                if (fi.Exists)
                {
                    return strUri;
                }
            }
            return null;
        }

        public void AddNewImageFromFile(string strUseUrl, string strOrigUrl)
        {
            XPressPrintObject ImageObj = new XPressPrintObject(strUseUrl, strOrigUrl, this);
            ImageObj.PropertyChanged += new PropertyChangedEventHandler(obj_PropertyChanged);
            ImagesToPrint.Add(ImageObj);
            // The list is no longer empty, so the Next button can go forward.
            _wnd.Next_Button.IsEnabled = true;
        }

        public void AbortOrder()
        {
            OrderInfo info = _ctrl.OrderInfo;
            // Only an order in the Started state is aborted; other states are left alone.
            if (info.Status == OrderInfo.ENPOrderStatus.Started)
            {
                _ctrl.AbortOrder();
            }
        }

        /// <summary>
        /// Sends every print item to the server and starts processing. The subtotal is summed here
        /// from the item prices, not taken from the server.
        /// </summary>
        public bool OpenOrder()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            _ctrl.NewOrder();
            double nSubTotal = 0;
            foreach (XPressPrintObject p in _images2Print)
            {
                _ctrl.AddItemToOrder(p.ImageSource, p.OriginalUrl, p.PrintSize, p.PaperType, p.NrOfCopies);
                nSubTotal += p.Price;
            }
            ServerResponse sr = _ctrl.StartProcessingOrder();
            Mouse.OverrideCursor = null;

            if (sr.Success == false)
            {
                if (sr.MessageToUser != "")
                {
                    NPMessageBox.Show(Window, sr.MessageToUser, NPResourceUtilities.GetUIString("IDS_OP_NOKIA_EXPRESSPRINT"), ENPMessageBoxIcon.IconAlert);
                }
                return false;
            }
            OrderInfo info = _ctrl.OrderInfo;
            info.SubTotalAsDouble = nSubTotal;
            // The subtotal uses the default double formatting, so 3.5 becomes "3.5" plus the
            // currency, while OrderPrice always shows two decimals.
            info.SubTotalAsString = info.SubTotalAsDouble.ToString() + " " + _ctrl.SelectedProvider.Currency;

            // A Failed status ends the flow: the thanks tab shows the failure and IsDone is set.
            if (info.Status == OrderInfo.ENPOrderStatus.Failed)
            {
                ThanksTab.Result = NPResourceUtilities.GetUIString("IDS_OP_ORDER_FAILED");
                IsDone = true;
                return false;
            }
            else
            {
                ThanksTab.Result = NPResourceUtilities.GetUIString("IDS_OP_ORDER_PROCESSING");
            }
            if (sr.MessageToUser != "")
            {
                NPMessageBox.Show(Window, sr.MessageToUser, NPResourceUtilities.GetUIString("IDS_OP_NOKIA_EXPRESSPRINT"), ENPMessageBoxIcon.IconExclamation);
            }
            return true;
        }

        /// <summary>
        /// Completes the order and stores the server response in LastServerResponse. Finished,
        /// Failed and UserAborted each set their own result text, any other status leaves the
        /// previous text, and IsDone is set in every case.
        /// </summary>
        public void ProcessOrder()
        {
            _lastresponse = _ctrl.FinishOrder(false);
            OrderInfo info = _ctrl.OrderInfo;

            if (info.Status == OrderInfo.ENPOrderStatus.Finished)
            {
                ThanksTab.Result = NPResourceUtilities.GetUIString("IDS_OP_ORDER_SUCCESS");
            }
            else if (info.Status == OrderInfo.ENPOrderStatus.Failed)
            {
                ThanksTab.Result = NPResourceUtilities.GetUIString("IDS_OP_ORDER_FAILED");
            }
            else if (info.Status == OrderInfo.ENPOrderStatus.UserAborted)
            {
                ThanksTab.Result = NPResourceUtilities.GetUIString("IDS_OP_ORDER_ABORTED");
            }
            IsDone = true;
        }

        public void DuplicateImage(XPressPrintObject origImg)
        {
            if (_images2Print == null)
                return;

            // Items are matched by reference. The copy is inserted at the original's index, so it
            // appears just before the original; an item that is not found is ignored.
            for (int i = 0; i < _images2Print.Count; i++)
            {
                if (_images2Print[i] == origImg)
                {
                    XPressPrintObject newObj = new XPressPrintObject(origImg, this);
                    newObj.PropertyChanged += new PropertyChangedEventHandler(obj_PropertyChanged);
                    ImagesToPrint.Insert(i, newObj);
                    OnPropertyChanged("OrderPrice");
                    return;
                }
            }
        }

        /// <summary>
        /// Copies only paper type and print size to every item, including origImg itself; each item
        /// keeps its own number of copies.
        /// </summary>
        public void CopyOptionsToAllItems(XPressPrintObject origImg)
        {
            foreach (XPressPrintObject obj in _images2Print)
            {
                obj.PaperType = origImg.PaperType;
                obj.PrintSize = origImg.PrintSize;
            }
            OnPropertyChanged("OrderPrice");
        }
        #endregion

        #region Properties

        public ObservableCollection<XPressPrintObject> ImagesToPrint
        {
            get
            {
                if (_images2Print == null)
                {
                    _images2Print = new ObservableCollection<XPressPrintObject>();
                }
                return _images2Print;
            }
            set
            {
                _images2Print = value;
            }
        }
        public ServerResponse LastServerResponse
        {
            get 
            {
                return _lastresponse;
            }
        } 

        public OnlinePrintingController OnlinePrintingController
        {
            get 
            {
                return _ctrl;
            }
        } 

        /// <summary>
        /// An empty list from the server is replaced with one placeholder entry, so callers always
        /// get at least one element.
        /// </summary>
        public List<string> AvailablePrintSizes
        {
            get
            {
                List<string> list = _ctrl.AvailablePrintSizes();
                if (list.Count == 0)
                {
                    list.Add("Problem with server");
                }
                return list;
            }
        }

        public List<string> AvailablePaperTypes(string strPrintSize)
        {
            List<string> list = _ctrl.AvailablePaperTypes(strPrintSize); 
            if (list.Count == 0)
            {
                list.Add("Problem with server");
            }
            return list;
        }

        /// <summary>
        /// Keeps the previous paper type if the new print size offers it, and otherwise takes the
        /// first one. list[0] always exists because AvailablePaperTypes never returns an empty
        /// list.
        /// </summary>
        public string GetFirstPaperType(string strPrintSize, string strPreviousPaperType)
        {
            List<string> list = AvailablePaperTypes(strPrintSize);
            foreach (string s in list)
            {
                if (s == strPreviousPaperType)
                {
                    return s;
                }
            }
            return list[0];
        }

        public double GetPriceForItem(string PrintSize, string PaperType)
        {
            return _ctrl.GetPriceForItem(PrintSize, PaperType);  
        }

        public void RemoveItem(XPressPrintObject obj)
        {
            ImagesToPrint.Remove(obj);
            // Disables Next once the last item is removed; AddNewImageFromFile enables it again.
            if (ImagesToPrint.Count == 0)
            {
                _wnd.Next_Button.IsEnabled = false;
            }
            OnPropertyChanged("OrderPrice");
        }
        /// <summary>
        /// Null until BackgroundInit has created the order; the tab properties below read through
        /// it.
        /// </summary>
        public Order Order
        {
            get
            {
                return _order;
            }
        }

        public CustomerInfoTab CustomerInfoTab
        {
            get
            {
                return Order.CustomerInfoTab;
            }
        }

        public DeliveryInfoTab DeliveryInfoTab
        {
            get
            {
                return Order.DeliveryInfoTab;
            }
        }

        public ProviderTab ProviderTab
        {
            get
            {
                return Order.ProviderTab;
            }
        }

        public PaymentTab PaymentTab
        {
            get
            {
                return Order.PaymentTab;
            }
        }

        public ConfirmTab ConfirmTab
        {
            get
            {
                return Order.ConfirmTab;
            }
        }

        public ThanksTab ThanksTab
        {
            get
            {
                return Order.ThanksTab;
            }
        }

        public Window Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }

        public bool IsDone
        {
            get
            {
                return _isdone;
            }
            set
            {
                _isdone = value;
            }
        }

        public bool IsClosed
        {
            get
            {
                return _isclosed;
            }
            set
            {
                _isclosed = value;
            }
        }

        /// <summary>
        /// Sums the item prices and formats the total with two decimals and a leading space. For
        /// example, items priced 1.5 and 2.25 give " 3.75", followed by a space and the currency
        /// when a provider is selected.
        /// </summary>
        public string OrderPrice
        {
            get
            {
                double price = 0;
                foreach (XPressPrintObject pr in _images2Print)
                {
                    price += pr.Price;
                }
                if (_ctrl.SelectedProvider != null)
                {
                    return " " + price.ToString("F02") + " " + _ctrl.SelectedProvider.Currency;
                }
                return " " + price.ToString("F02");
            }
        }
        #endregion
    }
}
