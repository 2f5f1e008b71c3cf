/*
 * Wraps a ServiceProviderManager for the provider step of the print order and keeps the controller
 * it was built with. Init creates and initializes the manager. Close and the
 * ServiceProviderManager property both work on that manager, which is null until Init has run.
 */
using System.ComponentModel;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;
using Nokia.NokiaPhotos.Controllers;
namespace Nokia.NokiaPhotos.XpressPrint
{
    public class ProviderTab : INotifyPropertyChanged
    {
        private XpressPrintController _controller;
        private ServiceProviderManager _mgr;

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
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion

        public ProviderTab(XpressPrintController controller)
        {
            this._controller = controller;
        }

        public void Init()
        {
            // A repeated call replaces any earlier manager with a new one.
            this._mgr = new ServiceProviderManager();
            this._mgr.Init();
        }

        public void Close()
        {
            // Persists whichever provider the manager currently has selected.
            this._mgr.SaveSelection();
        }

        public ServiceProviderManager ServiceProviderManager
        {
            get
            {
                return this._mgr;
            }
        }
    }
}
