/*
 * Shows a dialog whose log element is bound to a new LogManager created in the constructor,
 * reports whether that manager lists any previous order dates, and offers close and help-topic
 * handlers.
 */
using System.Windows;
using Nokia.NokiaPhotos.Dialogs;

namespace Nokia.NokiaPhotos.XpressPrint
{
    public partial class XpressPrintLogDlg : NPDialogBase
    {
        private Nokia.NokiaPhotos.Controllers.OnlinePrinting.LogManager _logmanager;

        public XpressPrintLogDlg()
        {
            InitializeComponent();
            _logmanager = new Nokia.NokiaPhotos.Controllers.OnlinePrinting.LogManager();
            // Must follow InitializeComponent, which creates the log_manager element that this
            // binding targets.
            this.log_manager.DataContext = _logmanager;
        }

        public bool HasPreviousOrders()
        {
            // An empty PreviousOrderDates list means there are no earlier orders, so this returns
            // false.
            if (_logmanager.PreviousOrderDates.Count == 0)
            {
                return false;
            }
            return true;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            Utilities.WinHelp.ShowNokiaPhotosHelp(Nokia.NokiaPhotos.Utilities.NPHelpTopicIDs.ID_HELP_ORDER_PRINTS);
        }
    }
}
