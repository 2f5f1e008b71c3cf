using System.ComponentModel;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Confirmation tab
    /// </summary>
    public class ConfirmTab : INotifyPropertyChanged
    {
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
        public ConfirmTab(XpressPrintController controller)
        {
            // No subscription is made here, so OrderInfo changes reach bindings only through
            // OrderInfo's own notifications.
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
    }
}
