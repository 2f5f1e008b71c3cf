/*
 * Credit card payment method: it keeps the card type, number, holder, expiry date and security
 * code as strings, raises a change event on each edit, and writes them as a credit_card element
 * for the order request. The list of accepted card types is filled through AddNewCard, and the
 * first name added becomes the selected type.
 */
using System.Collections.Generic;
using System.Xml;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class CreditCard : PaymentMethod
    {
        private string _cardnumber;
        private string _cardholder;
        private string _expiredate;
        private string _securitycode;
        private string _selectedcard;
        private List<string> _cardlist;

        public CreditCard()
        {
            _cardnumber = "";
            _cardholder = "";
            _expiredate = "";
            _securitycode = "";
            _selectedcard = "";
            // All fields start as empty strings, which AllMandatoryFilled treats as not filled.
            _cardlist = new List<string>();

            Tender = ENPTenderType.CreditCard;
        }

        /// <summary>
        /// True only when all five strings differ from empty; for example, a card with everything
        /// set except an empty ExpireDate returns false.
        /// </summary>
        public override bool AllMandatoryFilled()
        {
            if (_cardnumber != "" &&
                _cardholder != "" &&
                _expiredate != "" &&
                _securitycode != "" &&
                _selectedcard != "")
            {
                return true;
            }

            return false;
        }

        public override XmlNode ToXmlNode(XmlDocument xmlRequest)
        {
            // Children are written in a fixed order: card_type, card_number, card_holder, expires,
            // vcode, each holding the current property value as text.
            XmlNode card = xmlRequest.CreateElement("credit_card");
                
            XmlNode type = xmlRequest.CreateElement("card_type");
            type.InnerText = SelectedCard;
            card.AppendChild(type);
            type = xmlRequest.CreateElement("card_number");
            type.InnerText = CardNumber;
            card.AppendChild(type);
            type = xmlRequest.CreateElement("card_holder");
            type.InnerText = CardHolder;
            card.AppendChild(type);
            type = xmlRequest.CreateElement("expires");
            type.InnerText = ExpireDate;
            card.AppendChild(type);
            type = xmlRequest.CreateElement("vcode");
            type.InnerText = SecurityCode;
            card.AppendChild(type);

            return card;
        }

        public List<string> CardList
        {
            get
            {
                return _cardlist;
            }
        }

        public void AddNewCard( string strCardName)
        {
            // Only the first added card is selected automatically; later additions leave the
            // selection alone, and the same name may be added twice.
            if (SelectedCard == "")
            {
                SelectedCard = strCardName;
            }

            _cardlist.Add(strCardName);
            // The list is changed in place, so a notification is raised by name to tell listeners
            // its contents changed; PaymentInfo forwards any change from a credit card as a
            // CreditCard change.
            OnPropertyChanged("CardList");
        }

        public string SelectedCard
        {
            get
            {
                return _selectedcard;
            }
            set
            {
                _selectedcard = value;
                OnPropertyChanged("SelectedCard");
            }
        }

        public string CardNumber
        {
            get
            {
                return _cardnumber;
            }
            set
            {
                _cardnumber = value;
                OnPropertyChanged("CardNumber");
            }
        }

        public string CardHolder
        {
            get
            {
                return _cardholder;
            }
            set
            {

                _cardholder = value;
                OnPropertyChanged("CardHolder");
            }
        }

        public string ExpireDate
        {
            get
            {
                return _expiredate;
            }
            set
            {
                _expiredate = value;
                OnPropertyChanged("ExpireDate");
            }
        }

        public string SecurityCode
        {
            get
            {
                return _securitycode;
            }
            set
            {
                _securitycode = value;
                OnPropertyChanged("SecurityCode");
            }
        }

    }
}
