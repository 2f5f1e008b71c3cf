/*
 * Holds the observable state of one online print order: its status, abort and upload flags, totals
 * as numbers and as text, provider texts, order id, a creation timestamp and an upload progress
 * counter. Each public setter stores its value and raises PropertyChanged, so bound views refresh.
 * Clear resets every field, and the constructor calls it. Progress is driven by setting
 * ImagesToSend first, then calling ReportProgress once per step, while ProgressPercent reads the
 * ratio.
 */
using System;
using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class OrderInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached, so setting properties with
        /// no listeners does nothing extra.
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        /// <summary>
        /// Members start at 1, so the zero default of the type matches no member; the constructor's
        /// call to Clear sets NotStarted instead.
        /// </summary>
        public enum ENPOrderStatus
        {
            NotStarted = 1,
            Started = 2,
            Finished = 3,
            UserAborted = 4,
            Failed = 5
        }
        public OrderInfo()
        {
            Clear();
        }

        private ENPOrderStatus _status;
        public ENPOrderStatus Status
        {
            // StatusAsText is derived from _status and has no setter of its own, so its change
            // notice is raised here alongside Status.
            set { _status = value; OnPropertyChanged("Status"); OnPropertyChanged("StatusAsText"); }
            get { return _status; }
        }
        public string StatusAsText
        {
            get
            {
                string sRet = "";
                // Maps each status to a localized UI string by resource key; a value matching no
                // case returns the empty string.
                switch (_status)
                {
                    case ENPOrderStatus.Failed:
                        sRet = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_OP_ORDER_FAILED");
                        break;
                    case ENPOrderStatus.Finished:
                        sRet = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_OP_ORDER_SUCCESS");
                        break;
                    case ENPOrderStatus.NotStarted:
                        sRet = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_OP_ORDER_NOT_STARTED");                        
                        break;
                    case ENPOrderStatus.Started:
                        sRet = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_OP_ORDER_PROCESSING");                        
                        break;
                    case ENPOrderStatus.UserAborted:
                        sRet = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_OP_ORDER_ABORTED");                        
                        break;
                }
                return sRet;
            }
        }

        private bool _userabort;
        public bool UserAbort
        {
            set { _userabort = value; OnPropertyChanged("UserAbort"); }
            get { return _userabort; }
        }

        private bool _uploading;
        public bool Uploading
        {
            set { _uploading = value; OnPropertyChanged("Uploading"); }
            get { return _uploading; }
        }

        private double _subtotalasdouble;
        public double SubTotalAsDouble
        {
            set { _subtotalasdouble = value; OnPropertyChanged("SubTotalAsDouble"); }
            get { return _subtotalasdouble; }
        }

        private string _subtotalasstring;
        public string SubTotalAsString
        {
            set { _subtotalasstring = value; OnPropertyChanged("SubTotalAsString"); }
            get { return _subtotalasstring; }
        }

        private double _totalasdouble;
        public double TotalAsDouble
        {
            set { _totalasdouble = value; OnPropertyChanged("TotalAsDouble"); }
            get { return _totalasdouble; }
        }

        private string _totalasstring;
        public string TotalAsString
        {
            set { _totalasstring = value; OnPropertyChanged("TotalAsString"); }
            get { return _totalasstring; }
        }

        private string _currentitemurl;
        public string CurrentItemUrl
        {
            set { _currentitemurl = value; OnPropertyChanged("CurrentItemUrl"); }
            get { return _currentitemurl; }
        }

        private string _providermessage;
        public string ProviderMessage
        {
            set { _providermessage = value; OnPropertyChanged("ProviderMessage"); }
            get { return _providermessage; }
        }

        private string _termsandconditions;
        public string TermsAndConditions
        {
            set { _termsandconditions = value; OnPropertyChanged("TermsAndConditions"); }
            get { return _termsandconditions; }
        }

        private string _orderdateandtime;

        /// <summary>
        /// Read-only, with no change notice; it is written only by Clear, so it shows when the
        /// object was built or last cleared.
        /// </summary>
        public string OrderDateAndTime
        {
            get { return _orderdateandtime; }
        }

        private string _orderid;
        public string OrderId
        {
            set { _orderid = value; OnPropertyChanged("OrderId"); }
            get { return _orderid; }
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged events fire and bound views
        /// keep their old values until another setter runs.
        /// </summary>
        public void Clear()
        {
            _status = ENPOrderStatus.NotStarted;
            _userabort = false;
            _uploading = false;
            // The text totals reset to "0" to match the 0.0 numeric totals below.
            _subtotalasstring = "0";
            _totalasstring = "0";
            _currentitemurl = "";
            _providermessage = "";
            _termsandconditions = "";
            _orderid = "";
            _totalasdouble = 0.0;
            _subtotalasdouble = 0.0;

            _maxprogresssteps = 0;
            _currentprogress = 0;
            DateTime lTmpTime = DateTime.Now;
            // Joins the current culture's long date and long time with a space.
            _orderdateandtime = lTmpTime.ToLongDateString() + " " + lTmpTime.ToLongTimeString();
        }

        int _maxprogresssteps;
        int _currentprogress;

        public void ReportProgress()
        {
            // The counter has no upper bound, so calls beyond the step count push the percentage
            // past 100.
            _currentprogress++;
            OnPropertyChanged("ProgressPercent");
        }

        /// <summary>
        /// Write-only, and it adds one step beyond the image count while leaving _currentprogress
        /// alone. With 4 images there are 5 steps, so 5 ReportProgress calls reach 100.
        /// </summary>
        public int ImagesToSend
        {
            set
            {
                _maxprogresssteps = value + 1;
            }
        }

        public double ProgressPercent
        {
            // Assignments are ignored; the value is always computed in the getter.
            set
            {
                //do nothing
                
            }
            get
            {
                double dRet = 0;
                // Until ImagesToSend is set the step count is 0, and this check returns 0 instead
                // of dividing by zero.
                if (_maxprogresssteps > 0)
                {
                    // Multiplying by 100.0 forces floating-point division; 2 of 5 steps gives
                    // 40.0.
                    dRet = _currentprogress * 100.0 / _maxprogresssteps;
                }
                return dRet;
            }
        }
    }
}
