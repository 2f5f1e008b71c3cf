/*
 * Base for the credit card, invoice and pickup payment methods: it stores the tender type and an
 * identifier, keeps a list of payment fields, raises property change events, and converts the
 * tender type to and from its localized label. Subclasses set Tender in their constructor and
 * supply their own XML element and completeness check.
 */
using System;
using System.Collections;
using System.Xml;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public abstract class PaymentMethod: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        } 
        
        private ENPTenderType tender;
        private String strPaymentId;
        private ArrayList fields;

        public PaymentMethod()
        {
            fields = new ArrayList();
            // None until a subclass constructor sets Tender; TenderTypeAsText then yields an empty
            // label.
            tender = ENPTenderType.None;
            strPaymentId = "";
        }

        public ArrayList Fields
        {
            get
            {
                return fields;
            }
        }

        public void AddPaymentField(string strId)
        {
            // Only Id is set; Type, ClearText and UserValue stay at their defaults.
            PaymentField newField = new PaymentField();
            newField.Id = strId;

            fields.Add(newField);
        }

        public ENPTenderType Tender
        {
            get
            {
                return tender;
            }
            set
            {
                tender = value;
            }
        }

        public string TenderTypeAsText
        {
            get
            {
                switch (Tender)
                {
                    case ENPTenderType.CreditCard:
                        return NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_CREDITCARD");
                    case ENPTenderType.Invoice:
                        return NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_INVOICE");
                    case ENPTenderType.Pickup:
                        return NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_PICKUP");
                    default:
                        return "";
                }
            }
        }

        public static ENPTenderType TextAsTenderType(string tender)
        {
            // Inverse of TenderTypeAsText: it compares against the same resource strings, checked
            // in the order credit card, invoice, pickup, and text matching none gives None.
            if (tender == NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_CREDITCARD"))
            {
                return ENPTenderType.CreditCard;
            }
            else if (tender == NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_INVOICE"))
            {
                return ENPTenderType.Invoice;
            }
            else if (tender == NPResourceUtilities.GetUIString("IDS_OP_PAYMENT_PICKUP"))
            {
                return ENPTenderType.Pickup;
            }

            return ENPTenderType.None;
        }

        public string PaymentId
        {
            get
            {
                return strPaymentId;
            }
            set
            {
                strPaymentId = value;
            }
        }

        /// <summary>
        /// Builds this method's element in the given document without attaching it;
        /// PaymentInfo.GetPaymentData appends it under payment.
        /// </summary>
        public abstract XmlNode ToXmlNode(XmlDocument xmlRequest);

        public abstract bool AllMandatoryFilled();
    }
}
