using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Thanks tab
    /// </summary>
    public class ThanksTab : INotifyPropertyChanged
    {
        private XpressPrintController _controller;
        private string _result;

        /// <summary>
        /// property notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// called when updating property
        /// </summary>
        /// <param name="prop">property name</param>
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        //constructor
        public ThanksTab(XpressPrintController controller)
        {
            // No subscription is made here; only Result raises change notifications from this tab.
            _controller = controller;
        }

        /// <summary>
        /// Data obtained
        /// </summary>
        /// <returns>Data</returns>
        public OrderInfo OrderInfo
        {
            get
            {
                // Read live from the controller on each access.
                return _controller.OnlinePrintingController.OrderInfo;
            }
        }

        /// <summary>
        /// Order result
        /// </summary>
        /// <returns>Order result</returns>
        public string Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("Result");
            }
        }
    }
}
