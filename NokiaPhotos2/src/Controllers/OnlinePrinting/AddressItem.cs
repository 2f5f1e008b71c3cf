/*
 * AddressItem holds one field of an address form: its settings (title, mandatory and hide flags,
 * min, max, secret, selection options) and the value the user enters. Every constructor starts
 * from Clear, which blanks each string and sets the type to Text, then may set the id and property
 * name. Most setters raise PropertyChanged so a bound view can refresh. ToXmlNode turns the user's
 * value into request XML, either as an element named after Id or as an optional_field element that
 * carries Id in an attribute.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Xml;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class AddressItem : INotifyPropertyChanged
    {
        private string strTitle;
        private string strId;  // Field name (Get from xml) - need to send back to the store 
        private string strSubId; // In case the data is hidden inside sub nodes - the sub node will be marked with this name
        private string strMandatory; // 0/1
        private string strHide; // 0/1
        private ENPAddressItemType eType; 
        private string strMin;
        private string strMax;
        private string strSecret; // Will enable masking the password
        /// <summary>
        /// Text is 1, so Selection is 2. No member has the value 0, which is what an unassigned
        /// field would hold, so Clear assigns Text.
        /// </summary>
        public enum ENPAddressItemType {Text=1,Selection};
        private string strUserValue; // The value the user is putting in
        private string strPropertyName;
        ArrayList options;
        /// <summary>
        /// Neither Clear nor the Index setter touches this value, and changing it raises no
        /// notification.
        /// </summary>
        private int index;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(prop));
        }

        public AddressItem()
        {
            Clear();
        }

        public AddressItem(string Id)
        {
            Clear();
            strId = Id;
            // With this constructor the property name is the same as the id.
            strPropertyName = Id;
        }

        public AddressItem(string Id , string PropertyName)
        {
            Clear();
            strId = Id;
            strPropertyName = PropertyName;
        }

        void Clear()
        {
            // Clearing also replaces the options list, so any options added earlier are dropped.
            options = new ArrayList();
            strTitle = "";
            strId = "";
            strSubId = "";
            strMandatory = "";
            strHide = "";
            eType = ENPAddressItemType.Text;
            strMin = "";
            strMax = "";
            strSecret = "";
            strPropertyName = "";
            strUserValue = "";
        }

        public string PropertyName
        {
            get { return(strPropertyName); }
            set { strPropertyName = value; }
        }
        public string Title
        {
            get { return (strTitle); }
            set { strTitle = value; OnPropertyChanged("Title"); }
        }
        public string Id
        {
            get { return (strId); }
            // PropertyName is filled in only while it is empty. For example, new AddressItem()
            // followed by Id = "city" gives PropertyName "city", and a later Id = "town" leaves it
            // as "city".
            set { strId = value; OnPropertyChanged("Id"); if (strPropertyName == "") strPropertyName = value; }
        }
        public string SubId
        {
            get { return (strSubId); }
            // Unlike most setters, this one raises no change notification, and neither do the
            // UserValue and PropertyName setters.
            set { strSubId = value; }
        }
        public string Mandatory
        {
            get { return (strMandatory); }
            set { strMandatory = value; OnPropertyChanged("Mandatory"); }
        }
        public string Hide
        {
            get { return (strHide); }
            set { strHide = value;  OnPropertyChanged("Hide"); }
        }
        public ENPAddressItemType Type
        {
            get { return (eType); }
            set { eType = value; OnPropertyChanged("Type"); }
        }
        public string Min
        {
            get { return (strMin); }
            set { strMin = value; OnPropertyChanged("Min"); }
        }
        public string Max
        {
            get { return (strMax); }
            set { strMax = value; OnPropertyChanged("Max"); }
        }
        public string Secret
        {
            get { return (strSecret); }
            set { strSecret = value; OnPropertyChanged("Secret"); }
        }
        public string UserValue
        {
            get { return (strUserValue); }
            set { strUserValue = value; }
        }

        public void AddOption(string newOption)
        {
            if (options == null)
                options = new ArrayList();
            options.Add(newOption);
        }

        public ArrayList Options
        {
            // The live list is returned, so callers can change the item's options through it.
            get { return (options); }
        }

        public System.Xml.XmlNode ToXmlNode(XmlDocument xmlRequest, bool optionalField)
        {
            if (optionalField == false)
            {
                // Id becomes the element name, so it must be a valid XML name. For example, Id
                // "zip" with UserValue "12345" gives <zip>12345</zip>.
                var xmlitem = xmlRequest.CreateElement(Id);
                xmlitem.InnerText = UserValue;
                return (xmlitem);
            }

            // For example, Id "zip" gives <optional_field id="zip">12345</optional_field>. Both
            // branches only create the node, and the caller must append it to the document.
            XmlNode optionalitem = xmlRequest.CreateElement("optional_field");
            var xmlid = xmlRequest.CreateAttribute("id");
            xmlid.Value = Id;
            optionalitem.Attributes.Append(xmlid);
            optionalitem.InnerText = UserValue;
            return (optionalitem);
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}
