using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Tab for delivery information
    /// </summary>
    public class DeliveryInfoTab : INotifyPropertyChanged
    {
        /// <summary>
        /// The tabs share one controller; each getter below reads through it, so nothing here
        /// caches delivery data.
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
        public DeliveryInfoTab(XpressPrintController controller)
        {
            _controller = controller;
            // Subscribes for the tab's lifetime and is never removed, so the delivery info object
            // keeps this tab alive.
            _controller.OnlinePrintingController.GetDeliveryInfo().PropertyChanged += new PropertyChangedEventHandler(DeliveryInfoPropertyChanged);
        }

        private void DeliveryInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any delivery field edit may complete or break the mandatory set, so the flag is
            // raised for every change.
            OnPropertyChanged("MandatoryFilled");

            // Only a BasicItems change alters the visible list; other edits need no refresh of it.
            if (e.PropertyName == "BasicItems")
            {
                OnPropertyChanged("VisibleBasicItems");
            }
        }

        /// <summary>
        /// Copy from customer information
        /// </summary>
        public void CopyFromCustomerInfo()
        {
            //if empty then copy, wanted to avoid two way binding problems
            if (_controller.OnlinePrintingController.GetDeliveryInfo().IsEmpty())
            {
                // Runs only when delivery info is empty, so any address the user already entered
                // is never overwritten.
                _controller.OnlinePrintingController.GetDeliveryInfo().CopyFrom(_controller.OnlinePrintingController.GetCustomerInfo());
            }
        }

        /// <summary>
        /// Save delivery information
        /// </summary>
        public void SaveInformation()
        {
            string id = _controller.OnlinePrintingController.SelectedProvider.ServiceId;

            // Saving is keyed by the selected provider's service id, so a provider must be
            // selected first.
            _controller.OnlinePrintingController.GetDeliveryInfo().SaveShippingInformation(id);
        }

        /// <summary>
        /// Determine if all mandatory fields have information
        /// </summary>
        /// <returns>True = all mandatory info exists</returns>
        public bool MandatoryFilled
        {
            get
            {
                return _controller.OnlinePrintingController.GetDeliveryInfo().AllMandatoryFilled();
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
                return _controller.OnlinePrintingController.GetDeliveryInfo().VisibleBasicItems;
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
                return _controller.OnlinePrintingController.GetDeliveryInfo().AdditionalItems;
            }
        }
    }
}
