/*
 * Builds and holds the tab objects for a print order, all sharing the one XpressPrintController
 * passed at construction. Init must run before the tab properties are read, since each returns
 * null until then. Only the provider tab gets its own Init call, which sets up its service
 * provider manager. CancelInit passes cancellation on to that manager when the provider tab
 * exists.
 */
using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;
namespace Nokia.NokiaPhotos.XpressPrint
{
    public class Order : INotifyPropertyChanged
    {
        private XpressPrintController _controller;
        private ProviderTab _providertab;
        private CustomerInfoTab _custinfotab;
        private DeliveryInfoTab _deliveryinfotab;
        private PaymentTab _paymenttab;
        private ConfirmTab _confirmtab;
        private ThanksTab _thankstab;

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Called when one of the properties changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forwards the event.
        /// </summary>
        /// <param name="prop">Changed attribute on this object.</param>
        protected void OnPropertyChanged(string prop)
        {
            // With no subscribers the event field is null, so this check lets the event be raised
            // when nothing is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion


        /// <summary>
        /// Only stores the controller; no tab exists until Init is called.
        /// </summary>
        public Order(XpressPrintController controller)
        {
            this._controller = controller;
        }

        public void Init()
        {
            // The provider tab is created and initialized first; the other five tabs are only
            // constructed and get the same controller.
            this._providertab = new ProviderTab(this._controller);
            this._providertab.Init();
            this._custinfotab = new CustomerInfoTab(this._controller);
            this._deliveryinfotab = new DeliveryInfoTab(this._controller);
            this._paymenttab = new PaymentTab(this._controller);
            this._confirmtab = new ConfirmTab(this._controller);
            this._thankstab = new ThanksTab(this._controller);
        }

        public void CancelInit()
        {
            // The provider tab is null when Init has not run, and then there is nothing to cancel.
            if (this._providertab != null)
            {
                this._providertab.ServiceProviderManager.CancelInit();
            }        
        
        }

        /// <summary>
        /// Each tab property returns the instance made by Init, or null before Init.
        /// </summary>
        public ProviderTab ProviderTab
        {
            get
            {
                return _providertab;
            }
        }

        public CustomerInfoTab CustomerInfoTab
        {
            get
            {
                return _custinfotab;
            }
        }

        public DeliveryInfoTab DeliveryInfoTab
        {
            get
            {
                return _deliveryinfotab;
            }
        }

        public PaymentTab PaymentTab
        {
            get
            {
                return _paymenttab;
            }
        }

        public ConfirmTab ConfirmTab
        {
            get
            {
                return _confirmtab;
            }
        }

        public ThanksTab ThanksTab
        {
            get
            {
                return _thankstab;
            }
        }
    }
}
