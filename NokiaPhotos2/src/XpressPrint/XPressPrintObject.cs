/*
 * Holds the print settings for one image (copies, print size, paper type, price, selection) and
 * keeps its price in step with them. Defaults and prices come from the shared
 * XpressPrintController. Changing print size, paper type or copy count raises a notification, and
 * OnPropertyChanged then recomputes Price from the controller's unit price times the copy count.
 * The copy constructor takes only the image paths from the source object and resets every print
 * setting to its default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Nokia.NokiaPhotos.XpressPrint
{
    /// <summary>
    /// Data for each print job that the user should do
    /// </summary>
    public class XPressPrintObject : INotifyPropertyChanged
    {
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
            // The price is recomputed only while a handler is attached, so during construction
            // nothing is recalculated; that is why SetDefaults sets Price itself.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
                
                //Need to update price if the print size or paper type or nr of copies are changed
                if (prop == "PrintSize" || prop == "PaperType" || prop == "NrOfCopies")
                {
                    // Price's setter only raises "Price" and "PriceAsText", which do not match
                    // this check, so there is no recursion. Example: a unit price of 0.5 with 3
                    // copies gives 1.5.
                    Price = _controller.GetPriceForItem(PrintSize, PaperType) * NrOfCopies;
                }
            }
        }

        private string _imgSource;
        private string _origUrl;
        private XpressPrintController _controller;
        private int _nrCopies;
        private string _printSize;
        private string _paperType;
        private double _price;
        private bool _isSelected;

        //constructor
        public XPressPrintObject(string strUseUrl, string strOrigUrl, XpressPrintController controller)
        {
            _imgSource = strUseUrl;
            _origUrl = strOrigUrl;
            _controller = controller;

            // SetDefaults reads the controller, so _controller must be assigned before this call.
            SetDefaults();
        }

        //constructor
        public XPressPrintObject(XPressPrintObject obj, XpressPrintController controller)
        {
            // Size, paper type and copy count are not copied from obj; SetDefaults resets them.
            _imgSource = obj.ImageSource;
            _origUrl = obj._origUrl;
            _controller = controller;

            SetDefaults();
        }

        //sets the default parameters
        private void SetDefaults()
        {
            //Set default print values
            NrOfCopies = 1;
            // With no available sizes, PrintSize stays null, and the next lines still ask the
            // controller for a paper type and price for a null size.
            if (_controller.AvailablePrintSizes != null && _controller.AvailablePrintSizes.Count > 0)
            {
                PrintSize = PrintController.AvailablePrintSizes[0];
            }
            // The paper type has to be settled before the price, because the price depends on both
            // size and paper type.
            PaperType = PrintController.GetFirstPaperType(PrintSize, PaperType);
            Price = PrintController.GetPriceForItem(PrintSize, PaperType) * NrOfCopies;
        }

        /// <summary>
        /// Returns only the price value + currency
        /// </summary>
        public string PriceAsText
        {
            get
            {
                // "F02" gives two decimals, so a price of 1.5 shows as " 1.50 " followed by the
                // selected provider's currency.
                return " " + Price.ToString("F02") + " " + _controller.OnlinePrintingController.SelectedProvider.Currency;
            }
        }

        /// <summary>
        /// Price
        /// </summary>
        public double Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
                OnPropertyChanged("PriceAsText");
            }
        }

        /// <summary>
        /// Number of copies
        /// </summary>
        public int NrOfCopies
        {
            get { return _nrCopies; }
            set
            {
                // Only the upper bound is checked against the provider's limit. For example, with
                // a limit of 10, setting 12 shows a dialog and stores 10.
                int maxCopies = _controller.OnlinePrintingController.SelectedProvider.MaxCopies;
                if (value <= maxCopies)
                {
                    _nrCopies = value;
                    OnPropertyChanged("NrOfCopies");
                }
                else
                {
                    string message = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_OP_MAX_COPIES_LABEL"), maxCopies);
                    Dialogs.NPMessageBox.Show(_controller.Window, message, NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), System.Windows.MessageBoxButton.OK);
                    _nrCopies = maxCopies;
                    OnPropertyChanged("NrOfCopies");
                }
            }
        }

        /// <summary>
        /// Print size
        /// </summary>
        public string PrintSize
        {
            get { return _printSize; }
            set
            {
                _printSize = value;

                // A new size can invalidate the current paper type, so the controller picks one
                // for the new size before "PrintSize" triggers the price recalculation, which
                // therefore uses the updated pair.
                PaperType = PrintController.GetFirstPaperType(PrintSize, PaperType);
                OnPropertyChanged("PrintSize");
                // Tells bindings to re-read AvailablePaperTypes, which depends on the new size.
                OnPropertyChanged("AvailablePaperTypes");
            }
        }

        /// <summary>
        /// Paper type
        /// </summary>
        public string PaperType
        {
            get { return _paperType; }
            set
            {
                _paperType = value;
                OnPropertyChanged("PaperType");
            }
        }

        /// <summary>
        /// Source
        /// </summary>
        public string ImageSource
        {
            get { return _imgSource; }
            // This setter and OriginalUrl's setter raise no notification, so bound views will not
            // see the change.
            set
            {
                _imgSource = value;
            }
        }

        /// <summary>
        /// Source
        /// </summary>
        public string OriginalUrl
        {
            get { return _origUrl; }
            set
            {
                _origUrl = value;
            }
        }
        
        /// <summary>
        /// Available paper types
        /// </summary>
        public List<string> AvailablePaperTypes
        {
            get
            {
                // Built fresh from the current print size on each read.
                return PrintController.AvailablePaperTypes(_printSize);
            }
        }

        /// <summary>
        /// Online printing controller
        /// </summary>
        public XpressPrintController PrintController
        {
            get { return _controller; }
        }

        /// <summary>
        /// Is image selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected;  }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
