using System.Collections.Generic;
using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Tab for customer info
    /// </summary>
    public class CustomerInfoTab : INotifyPropertyChanged
    {
        /// <summary>
        /// The tabs share one controller; each getter below reads through it, so nothing here
        /// caches customer data.
        /// </summary>
        private XpressPrintController _controller;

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
        public CustomerInfoTab(XpressPrintController controller)
        {
            _controller = controller;
            // Subscribes for the tab's lifetime and is never removed, so the customer info object
            // keeps this tab alive.
            _controller.OnlinePrintingController.GetCustomerInfo().PropertyChanged += new PropertyChangedEventHandler(CustomerInfoPropertyChanged);
        }

        private void CustomerInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to a customer field may change whether the mandatory set is complete, so
            // it is raised every time.
            OnPropertyChanged("MandatoryFilled");

            // Only a change to BasicItems alters which items are visible; other field edits leave
            // that list as it is.
            if (e.PropertyName == "BasicItems")
            {
                OnPropertyChanged("VisibleBasicItems");
            }
        }

        /// <summary>
        /// Save customer information
        /// </summary>
        public void SaveInformation()
        {
            // Saving is keyed by the selected provider's service id, so a provider must be
            // selected before this is called.
            string id = _controller.OnlinePrintingController.SelectedProvider.ServiceId;

            _controller.OnlinePrintingController.GetCustomerInfo().SaveCustomerInformation(id);
        }

        /// <summary>
        /// Determine if all mandatory fields have information
        /// </summary>
        /// <returns>True = all mandatory info exists</returns>
        public bool MandatoryFilled
        {
            get
            {
                // Computed on every read; bindings see a new value only when MandatoryFilled is
                // raised from the handler above.
                return _controller.OnlinePrintingController.GetCustomerInfo().AllMandatoryFilled();
            }
        }

        /// <summary>
        /// Visible basic items
        /// </summary>
        /// <returns>list of items</returns>
        public List<AddressItem> VisibleBasicItems
        {
            get
            {
                return _controller.OnlinePrintingController.GetCustomerInfo().VisibleBasicItems;
            }
        }

        /// <summary>
        /// List of additional items
        /// </summary>
        /// <returns>list of items</returns>
        public List<AddressItem> AdditionalItems
        {
            get
            {
                return _controller.OnlinePrintingController.GetCustomerInfo().AdditionalItems;
            }
        }
    }
}
