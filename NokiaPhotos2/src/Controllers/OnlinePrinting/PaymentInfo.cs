/*
 * Holds the payment methods offered for an order, the one the user chose, a voucher code and extra
 * optional fields, and raises change notifications for UI binding. The choice is stored as the
 * localized label of a method and is matched back to the method object by comparing
 * TenderTypeAsText. Change events from an added CreditCard are forwarded as a CreditCard change.
 * GetPaymentData writes the chosen method and the filled optional fields under
 * request/order/payment in an order request.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.ComponentModel; 

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class PaymentInfo : INotifyPropertyChanged
    {
        private ArrayList _paymentmethods;
        private string _selectedmethod;

        private string _vouchercode;
        private List<AddressItem> _additionalitems;

        public event PropertyChangedEventHandler PropertyChanged; 
        protected void OnPropertyChanged(string prop) 
        { 
            if (PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(prop)); 
        } 


        public PaymentInfo()
        {
            _paymentmethods = new ArrayList();
            _selectedmethod = "";

            _vouchercode = "";
            _additionalitems = new List<AddressItem>();
        }

        public String VoucherCode
        {
            get
            {
                return _vouchercode;
            }
            set
            {
                _vouchercode = value;
                OnPropertyChanged("VoucherCode");
            }
        }

        public void AddAdditionalField(AddressItem newItem)
        {
            newItem.PropertyName = "AdditionalItems";
            _additionalitems.Add(newItem);

            OnPropertyChanged("AdditionalItems");
        }
        public List<AddressItem> AdditionalItems
        {
            get
            {
                return _additionalitems;
            }
        }

        public List<string> AvailablePaymentMethods
        {
            get
            {
                // A new list is built on each read, in the order of AddPayment, so changing it
                // does not affect the methods held.
                List<string> cardList = new List<string>();
                foreach (PaymentMethod method in _paymentmethods)
                {
                    cardList.Add(method.TenderTypeAsText);
                }
                return cardList;
            }
        }

        public PaymentMethod GetSelectedPaymentMethod()
        {
            // Returns the first method whose localized label equals the selection, or null when
            // nothing matches, for example before any method is added.
            foreach (PaymentMethod method in _paymentmethods)
            {
                if (method.TenderTypeAsText == SelectedPaymentMethod)
                {
                    return method;
                }
            }

            return null;
        }

        public string SelectedPaymentMethod
        {
            get
            {
                return _selectedmethod;
            }
            set
            {
                _selectedmethod = value;
                OnPropertyChanged("SelectedPaymentMethod");
            }
        }

        public CreditCard CreditCard
        {
            get
            {
                // Returns the first CreditCard among the added methods, or null if none was added.
                foreach (PaymentMethod method in _paymentmethods)
                {
                    if (method is CreditCard)
                    {
                        return method as CreditCard;
                    }
                }
                return null;
            }
        }

        
        public ENPTenderType SelectedTenderType
        {
            get
            {
                // Maps the stored label back to a tender type; an unknown label gives
                // ENPTenderType.None.
                return PaymentMethod.TextAsTenderType(_selectedmethod);
            }
        }

        public void AddPayment(PaymentMethod newOption)
        {
            // Subscribes before adding, so later edits on the method, such as card details, reach
            // PaymentMethodPropertyChanged.
            newOption.PropertyChanged += new PropertyChangedEventHandler(PaymentMethodPropertyChanged); 
            _paymentmethods.Add(newOption);
            // The first method added becomes the selection; later ones leave it unchanged.
            if (SelectedPaymentMethod == "")
            {
                SelectedPaymentMethod = newOption.TenderTypeAsText;
            }

            OnPropertyChanged("AvailablePaymentMethods");
            // CreditCard is announced too because its result can change when a credit card method
            // is added.
            OnPropertyChanged("CreditCard");
        }

        /// <summary>
        /// Only a CreditCard sender raises a change. Events from Invoice or Pickup
        /// methods are ignored here.
        /// </summary>
        private void PaymentMethodPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CreditCard myCard = sender as CreditCard;
            if (myCard != null)
            {
                OnPropertyChanged("CreditCard");
            }
        } 

        public void GetPaymentData(XmlDocument xmlRequest)
        {
            XmlNode nodeRequest = null;
            XmlNode nodeParent = null;
            XmlNode nodePayment = null;

            // request must be a direct child of the document, that is, the root element; without
            // it nothing is written.
            nodeRequest = Helper.GetChildNode(xmlRequest, "request", false);
            if (nodeRequest == null)
            {
                return;
            }

            // order and payment are reused if present and created otherwise, so a second call
            // appends another method node to the same payment element.
            nodeParent = Helper.GetChildNode(nodeRequest, "order", false);
                if (nodeParent == null)
                {
                    nodeParent = xmlRequest.CreateElement("order");
                    nodeRequest.AppendChild(nodeParent);
                }

            nodePayment = Helper.GetChildNode(nodeParent, "payment", false);
            if (nodePayment == null)
            {
                nodePayment = xmlRequest.CreateElement("payment");
                nodeParent.AppendChild(nodePayment);
            }

            // Needs a selection that matches an added method; GetSelectedPaymentMethod returns
            // null otherwise, and this line then throws.
            XmlNode card = GetSelectedPaymentMethod().ToXmlNode(xmlRequest);
            nodePayment.AppendChild(card);

            foreach(AddressItem additional in AdditionalItems)
            {
                // Fields the user left empty are skipped; each filled one becomes an
                // optional_field carrying its Id as the id attribute.
                if (additional.UserValue != "")
                {
                    XmlElement addNode = xmlRequest.CreateElement("optional_field");                    
                    addNode.InnerText = additional.UserValue;
                    addNode.SetAttribute("id", additional.Id);
                    nodePayment.AppendChild(addNode);
                }
            }           
        }

    }
}
