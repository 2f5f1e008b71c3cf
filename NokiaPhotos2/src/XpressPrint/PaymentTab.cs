using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Payment tab
    /// </summary>
    public class PaymentTab : INotifyPropertyChanged
    {
        private XpressPrintController _controller;
        /// <summary>
        /// The payment info is taken once here, so Data keeps returning this instance even if the
        /// controller later hands out another.
        /// </summary>
        private PaymentInfo _payinfo;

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
        public PaymentTab(XpressPrintController controller)
        {
            _controller = controller;
            _payinfo = _controller.OnlinePrintingController.GeyPaymentInfo();
            // Subscribes to the object returned by this call for the tab's lifetime; it is never
            // unsubscribed.
            _controller.OnlinePrintingController.GeyPaymentInfo().PropertyChanged += new PropertyChangedEventHandler(PaymentInfoPropertyChanged);
        }

        private void PaymentInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every payment change, including a switch of method, may change completeness, so the
            // flag is always raised.
            OnPropertyChanged("MandatoryFilled");
        }

        /// <summary>
        /// Determine if all mandatory fields have information
        /// </summary>
        /// <returns>True = all mandatory info exists</returns>
        public bool MandatoryFilled
        {
            get
            {
                // Checks only the currently selected payment method; fields of other methods do
                // not count.
                return this.Data.GetSelectedPaymentMethod().AllMandatoryFilled();
            }
        }

        /// <summary>
        /// Payment data
        /// </summary>
        /// <returns>data</returns>
        public PaymentInfo Data
        {
            get
            {
                return _payinfo;
            }
        }
    }
}
