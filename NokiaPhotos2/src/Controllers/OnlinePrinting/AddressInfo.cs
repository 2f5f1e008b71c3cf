/*
 * Keeps the customer and delivery address fields for an online print order. It restores and stores
 * the user's entries in the current user's registry under a key per service id, and writes the
 * filled fields into an XML request document. CustomerInfo and DeliveryInfo each hold a list of
 * basic items, which get titles from UI string resources and may be hidden, and a list of
 * additional items. Both classes hook every added item's PropertyChanged, so an edit to one item
 * is raised again as a change of the list it belongs to. DeliveryInfo can take its values from a
 * CustomerInfo through CopyFrom. AddressInfo is a separate ArrayList-based holder that only
 * collects items and writes them under the delivery information element, with no change events and
 * no registry storage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.Win32;
using System.Collections;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class CustomerInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty delegate so the event is never null and OnPropertyChanged can raise
        /// it without a null check, even before any listener subscribes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void OnPropertyChanged(String prop)
        {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        //###########################################
        //
        //
        //member
        //
        //
        //###########################################
        private List<AddressItem> _basicitems = null;
        /// <summary>
        /// Additional items keep their own insertion order and are written after all basic items in
        /// GetAddressData.
        /// </summary>
        private List<AddressItem> _additionalitems = null;
        //###########################################
        //
        //
        //constructors
        //
        //
        //###########################################
        public CustomerInfo()
        {
            _basicitems = new List<AddressItem>();
            _additionalitems = new List<AddressItem>();
        }


        /// <summary>
        /// Gives the item a display title from UI string resources for the nine known ids and falls
        /// back to the raw Id for any other. It then subscribes the item to SubPropertyChanged and
        /// tags it with "BasicItems", which is the name SubPropertyChanged raises when the item
        /// changes.
        /// </summary>
        public void AddBasicCustomerInfo(AddressItem newItem)
        {
            switch (newItem.Id)
            {
                case "first_name":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_FIRST_NAME");
                    break;
                case "last_name":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_LAST_NAME");
                    break;
                case "p_o_box":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_PO_BOX");
                    break;
                case "extension":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_EXTENSION");
                    break;
                case "street":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_STREET_ADDRESS");
                    break;
                case "postal_zip_code":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_POSTAL_ZIP_CODE");
                    break;
                case "city":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_CITY");
                    break;
                case "state_province":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_STATE_PROVINCE");
                    break;
                case "country_region":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_COUNTRY_REGION");
                    break;
                // Any id not matched above uses its own text as the title, so the field still gets
                // a label.
                default:
                    newItem.Title = newItem.Id;
                    break;
            }
            newItem.PropertyChanged += new PropertyChangedEventHandler(SubPropertyChanged);
            newItem.PropertyName = "BasicItems";
            // Index counts from 1 in the order basic items are added; for example, with two basic
            // items already present the new one gets 2 + 1 = 3.
            newItem.Index = _basicitems.Count + 1;
            _basicitems.Add(newItem);
            OnPropertyChanged("BasicItems");
            // VisibleBasicItems is rebuilt from _basicitems on each read, so it is raised as well
            // for bindings to pick up the new item.
            OnPropertyChanged("VisibleBasicItems");
        }

        /// <summary>
        /// No title is set here, so an additional item keeps whatever Title the caller gave it.
        /// </summary>
        public void AddAdditionalCustomerInfo(AddressItem newItem)
        {
            newItem.PropertyChanged += new PropertyChangedEventHandler(SubPropertyChanged);
            newItem.PropertyName = "AdditionalItems";
            // Numbering continues after the basic items present at this moment; for example, with
            // 9 basic items and 2 additional ones already added, the new item gets 9 + 2 + 1 = 12.
            newItem.Index = _basicitems.Count + _additionalitems.Count + 1;
            _additionalitems.Add(newItem);
            OnPropertyChanged("AdditionalItems");
        }

        //###########################################
        //
        //
        // properties
        //
        //
        //###########################################
        public List<AddressItem> VisibleBasicItems
        {
            // Builds a new list on each read that holds only items whose Hide is not "1", in their
            // original order. The items are the same objects, so edits to them reach _basicitems,
            // but adding to or removing from the returned list does not.
            get
            {
                List<AddressItem> items = new List<AddressItem>();
                foreach (AddressItem item in _basicitems)
                {
                    if (item.Hide != "1")
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        public List<AddressItem> AdditionalItems
        {
            get
            {
                // Returns the stored list itself, so an item added through this property skips the
                // handler hookup and PropertyName tag that AddAdditionalCustomerInfo performs.
                return _additionalitems;
            }
        }
        //###########################################
        //
        //
        // public functions
        //
        //
        //###########################################

        public void SaveCustomerInformation(string strServiceId)
        {
            // Helper.OpenOrCreateSubKey is called for each level of the path in turn, and each
            // result replaces the last, so only the per-service Customer key receives values.
            RegistryKey customer = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos");
            customer = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting");
            customer = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId);
            customer = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId + "\\Customer");
            foreach (AddressItem item in _basicitems)
            {
                // Only items with both an Id and a non-empty value are written, each as a string
                // value named by its Id. Hidden basic items are included; an empty field writes
                // nothing and leaves any value already stored under that name as it was.
                if (item.Id != "" && item.UserValue != "")
                {
                    customer.SetValue(item.Id, item.UserValue, RegistryValueKind.String);
                }
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.Id != "" && item.UserValue != "")
                {
                    customer.SetValue(item.Id, item.UserValue, RegistryValueKind.String);
                }
            }
        }


        public void LoadCustomerInformation(string strServiceId)
        {
            // Opens the key for writing as well as reading. OpenSubKey returns null when no key
            // exists for this service, and in that case every item is left unchanged.
            RegistryKey customer = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId + "\\Customer", true);
            if (customer == null) return;
            string value;
            foreach (AddressItem item in _basicitems)
            {
                // Values are matched by Id only, so two items that share an Id but differ in SubId
                // get the same stored value. A missing value name gives null, and the item then
                // keeps its current UserValue.
                value = (string)customer.GetValue(item.Id);
                if (value != null) { item.UserValue = value; }
            }
            foreach (AddressItem item in _additionalitems)
            {
                value = (string)customer.GetValue(item.Id);
                if (value != null) { item.UserValue = value; }
            }
            // All three list names are raised after loading, since any of them may now show
            // changed values.
            OnPropertyChanged("BasicItems");
            OnPropertyChanged("VisibleBasicItems");
            OnPropertyChanged("AdditionalItems");
        }

        /// <summary>
        /// Walks _basicitems rather than VisibleBasicItems, so hidden mandatory items are checked
        /// too. Only a UserValue of exactly "" counts as unfilled, so a null value passes. With no
        /// items at all the result is true.
        /// </summary>
        public bool AllMandatoryFilled()
        {
            foreach (AddressItem item in _basicitems)
            {
                if (item.Mandatory == "1" && item.UserValue == "") { return false; }
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.Mandatory == "1" && item.UserValue == "") { return false; }
            }
            return true;
        }
        //###########################################
        //
        //
        // private functions
        //
        //
        //###########################################
        private void SubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays a change of any field inside an item as a change of the whole list named by
            // the item's PropertyName, so views bound to BasicItems or AdditionalItems refresh. An
            // item with an empty PropertyName is ignored, and for a basic item only BasicItems is
            // raised, not VisibleBasicItems.
            if (sender is AddressItem)
            {
                AddressItem item = (sender as AddressItem);
                if (item.PropertyName != "")
                {
                    this.OnPropertyChanged(item.PropertyName);
                }
            }
        }

        /// <summary>
        /// Writes every basic and additional item that has a UserValue under
        /// request/customer_information of the given document. If Helper.GetChildNode finds no
        /// request element, nothing is written; customer_information is created when absent. Nodes
        /// are only appended, so calling this twice on the same document adds every item twice.
        /// </summary>
        public void GetAddressData(XmlDocument xmlRequest)
        {
            XmlNode xnRequest = null, xnCustomerInfo = null, xnTmpNode = null;
            xnRequest = Helper.GetChildNode(xmlRequest, "request", false);
            if (xnRequest == null) return;
            xnCustomerInfo = Helper.GetChildNode(xnRequest, "customer_information", false);
            if (xnCustomerInfo == null)
            {
                xnCustomerInfo = xmlRequest.CreateElement("customer_information");
                xnRequest.AppendChild(xnCustomerInfo);
            }
            foreach (AddressItem item in _basicitems)
            {
                // A basic item with no SubId goes straight under customer_information; one with a
                // SubId goes under the child named by that SubId, so items sharing a SubId are
                // grouped in one element.
                if (item.SubId == "" && item.UserValue != "") //append straight build node
                {
                    xnCustomerInfo.AppendChild(item.ToXmlNode(xmlRequest, false)); //item should be sub element
                }
                else if (item.UserValue != "")//search for the subnode or create subnode then add item to the subnode)
                {
                    xnTmpNode = Helper.GetOrCreateChildNode(xmlRequest, xnCustomerInfo, item.SubId);
                    xnTmpNode.AppendChild(item.ToXmlNode(xmlRequest, false)); //item should be sub element
                }
            }
            foreach (AddressItem item in _additionalitems)
            {
                // Additional items always go directly under customer_information, whatever their
                // SubId, and are built with ToXmlNode's second argument set to true, unlike basic
                // items.
                if (item.UserValue != "")
                {
                    xnCustomerInfo.AppendChild(item.ToXmlNode(xmlRequest, true));
                }
            }
        }
    }

    /// <summary>
    /// Mirrors CustomerInfo for the delivery address, but stores under a DeliveryInfo registry key,
    /// writes under request/order/delivery_information, can be filled from a CustomerInfo, and does
    /// not number its items.
    /// </summary>
    public class DeliveryInfo : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void OnPropertyChanged(String prop)
        {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        //###########################################
        //
        //
        //member
        //
        //
        //###########################################
        private List<AddressItem> _basicitems = null;
        private List<AddressItem> _additionalitems = null;
        //###########################################
        //
        //
        //constructors
        //
        //
        //###########################################
        public DeliveryInfo()
        {
            _basicitems = new List<AddressItem>();
            _additionalitems = new List<AddressItem>();
        }

        /// <summary>
        /// Sets the same titles as AddBasicCustomerInfo for the same ids and tags the item
        /// "BasicItems" for SubPropertyChanged; no Index is assigned.
        /// </summary>
        public void AddBasicShippingInfo(AddressItem newItem)
        {
            switch (newItem.Id)
            {
                case "first_name":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_FIRST_NAME");
                    break;
                case "last_name":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_LAST_NAME");
                    break;
                case "p_o_box":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_PO_BOX");
                    break;
                case "extension":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_EXTENSION");
                    break;
                case "street":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_STREET_ADDRESS");
                    break;
                case "postal_zip_code":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_POSTAL_ZIP_CODE");
                    break;
                case "city":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_CITY");
                    break;
                case "state_province":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_STATE_PROVINCE");
                    break;
                case "country_region":
                    newItem.Title = NPResourceUtilities.GetUIString("IDS_OP_COUNTRY_REGION");
                    break;
                default:
                    newItem.Title = newItem.Id;
                    break;
            }
            newItem.PropertyChanged += new PropertyChangedEventHandler(SubPropertyChanged);
            newItem.PropertyName = "BasicItems";
            _basicitems.Add(newItem);
            OnPropertyChanged("BasicItems");
            OnPropertyChanged("VisibleBasicItems");
        }

        /// <summary>
        /// Tags the item "AdditionalItems" so its edits are raised as a change of that list; as
        /// with basic items, no Index is assigned.
        /// </summary>
        public void AddAdditionalShippingInfo(AddressItem newItem)
        {
            newItem.PropertyChanged += new PropertyChangedEventHandler(SubPropertyChanged);
            newItem.PropertyName = "AdditionalItems";
            _additionalitems.Add(newItem);
            OnPropertyChanged("AdditionalItems");
        }

        /// <summary>
        /// True only when every basic and additional item, hidden ones included, has a UserValue of
        /// exactly "". With no items it returns true, and a null UserValue counts as not empty.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (AddressItem item in _basicitems)
            {
                if (item.UserValue != "") return false;
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.UserValue != "") return false;
            }
            return true;
        }
        /// <summary>
        /// Copies values from a CustomerInfo into matching delivery items, pairing items by both Id
        /// and SubId. Basic items are looked up only among the customer's visible basic items, so a
        /// field hidden on the customer side is not copied, and an item with no match keeps its
        /// current value. For example, a delivery item with Id city and SubId x takes the value of
        /// a customer item (city, x) but not of (city, "").
        /// </summary>
        public void CopyFrom(CustomerInfo info)
        {
            foreach (AddressItem item in _basicitems)
            {
                AddressItem itemfound = GetAddressItem(info.VisibleBasicItems, item.Id, item.SubId);
                if (itemfound != null)
                {
                    item.UserValue = itemfound.UserValue;
                }

            }
            foreach (AddressItem item in _additionalitems)
            {
                // Additional items are matched only against the customer's additional items, never
                // against its basic ones.
                AddressItem itemfound = GetAddressItem(info.AdditionalItems, item.Id, item.SubId);
                if (itemfound != null)
                {
                    item.UserValue = itemfound.UserValue;
                }

            }
            OnPropertyChanged("BasicItems");
            OnPropertyChanged("VisibleBasicItems");
            OnPropertyChanged("AdditionalItems");
        }

        /// <summary>
        /// Linear search that returns the first item whose Id and SubId both equal the given
        /// strings under ordinal string equality. It returns null when none matches, including for
        /// an empty list.
        /// </summary>
        public AddressItem GetAddressItem(List<AddressItem> items, string strId, string strSubId)
        {
            foreach (AddressItem item in items)
            {
                if (item.Id == strId && item.SubId == strSubId)
                {
                    return item;
                }
            }
            return null;
        }
        //###########################################
        //
        //
        // properties
        //
        //
        //###########################################
        public List<AddressItem> VisibleBasicItems
        {
            get
            {
                List<AddressItem> items = new List<AddressItem>();
                foreach (AddressItem item in _basicitems)
                {
                    if (item.Hide != "1")
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        public List<AddressItem> AdditionalItems
        {
            get
            {
                return _additionalitems;
            }
        }
        //###########################################
        //
        //
        // public functions
        //
        //
        //###########################################

        public void SaveShippingInformation(string strServiceId)
        {
            // Same path walk as SaveCustomerInformation, ending at the per-service DeliveryInfo
            // key; items with an empty Id or an empty UserValue are skipped.
            RegistryKey ShippingInfo = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos");
            ShippingInfo = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting");
            ShippingInfo = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId);
            ShippingInfo = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId + "\\DeliveryInfo");
            foreach (AddressItem item in _basicitems)
            {
                if (item.Id != "" && item.UserValue != "")
                {
                    ShippingInfo.SetValue(item.Id, item.UserValue, RegistryValueKind.String);
                }
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.Id != "" && item.UserValue != "")
                {
                    ShippingInfo.SetValue(item.Id, item.UserValue, RegistryValueKind.String);
                }
            }
        }


        public void LoadShippingInformation(string strServiceId)
        {
            // Returns without changes when no DeliveryInfo key exists for this service. Otherwise
            // a stored value replaces an item's UserValue only when a value named by that Id
            // exists.
            RegistryKey shippingInfo = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId + "\\DeliveryInfo", true);
            if (shippingInfo == null) return;
            string value;
            foreach (AddressItem item in _basicitems)
            {
                value = (string)shippingInfo.GetValue(item.Id);
                if (value != null) { item.UserValue = value; }
            }
            foreach (AddressItem item in _additionalitems)
            {
                value = (string)shippingInfo.GetValue(item.Id);
                if (value != null) { item.UserValue = value; }
            }
        }
        public bool AllMandatoryFilled()
        {
            // Same rule as CustomerInfo.AllMandatoryFilled: hidden items are checked, and only a
            // value of exactly "" fails a mandatory item.
            foreach (AddressItem item in _basicitems)
            {
                if (item.Mandatory == "1" && item.UserValue == "") { return false; }
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.Mandatory == "1" && item.UserValue == "") { return false; }
            }
            return true;
        }
        //###########################################
        //
        //
        // private functions
        //
        //
        //###########################################
        private void SubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is AddressItem)
            {
                AddressItem item = (sender as AddressItem);
                if (item.PropertyName != "")
                {
                    this.OnPropertyChanged(item.PropertyName);
                }
            }
        }

        /// <summary>
        /// Same placement rules as CustomerInfo.GetAddressData, but under
        /// request/order/delivery_information. order and delivery_information are created when
        /// missing, while request must already exist or nothing is written.
        /// </summary>
        public void GetAddressData(XmlDocument xmlRequest)
        {
            XmlNode xnRequest = null, xnOrder = null, xnDeliveryInfo = null, xnTmpNode = null;
            xnRequest = Helper.GetChildNode(xmlRequest, "request", false);
            if (xnRequest == null) return;
            xnOrder = Helper.GetChildNode(xnRequest, "order", false);
            if (xnOrder == null)
            {
                xnOrder = xmlRequest.CreateElement("order");
                xnRequest.AppendChild(xnOrder);
            }
            xnDeliveryInfo = Helper.GetChildNode(xnOrder, "delivery_information", false);
            if (xnDeliveryInfo == null)
            {
                xnDeliveryInfo = xmlRequest.CreateElement("delivery_information");
                xnOrder.AppendChild(xnDeliveryInfo);
            }
            foreach (AddressItem item in _basicitems)
            {
                if (item.SubId == "" && item.UserValue != "") //append straight build node
                {
                    xnDeliveryInfo.AppendChild(item.ToXmlNode(xmlRequest, false)); //item should be sub element
                }
                else if (item.UserValue != "")//search for the subnode or create subnode then add item to the subnode)
                {
                    xnTmpNode = Helper.GetOrCreateChildNode(xmlRequest, xnDeliveryInfo, item.SubId);
                    xnTmpNode.AppendChild(item.ToXmlNode(xmlRequest, false)); //item should be sub element
                }
            }
            foreach (AddressItem item in _additionalitems)
            {
                if (item.UserValue != "")
                {
                    xnDeliveryInfo.AppendChild(item.ToXmlNode(xmlRequest, true));
                }
            }
        }
    }

    /// <summary>
    /// Collects address items in three ArrayLists and writes them into
    /// request/order/delivery_information; it sets no titles, raises no change events and does not
    /// touch the registry.
    /// </summary>
    public class AddressInfo
    {
        //###########################################
        //
        //
        // member variables
        //
        //
        //###########################################
        private System.Collections.ArrayList basicAddressItems;
        private System.Collections.ArrayList addressItems;
        private System.Collections.ArrayList additionalAddressItems;

        //###########################################
        //
        //
        // constructors
        //
        //
        //###########################################
        public AddressInfo()
        {
            basicAddressItems = new System.Collections.ArrayList();
            addressItems = new System.Collections.ArrayList();
            additionalAddressItems = new System.Collections.ArrayList();
        }
        //###########################################
        //
        //
        // public functions
        //
        //
        //###########################################
        public void GetAddressData(XmlDocument xmlRequest)
        {
            // Unlike DeliveryInfo.GetAddressData, this writes every item whatever its UserValue.
            // Basic and address items use their Title as the element name, so each Title must be a
            // valid XML name or CreateElement throws an XmlException.
            XmlNode xnRequest, xnOrder, xnDeliveryInfo;
            int i;
            AddressItem item;
            XmlElement element;
            XmlElement parentElement;

            xnRequest = Helper.GetChildNode(xmlRequest, "request", false);
            if (xnRequest == null) return;

            xnOrder = Helper.GetChildNode(xnRequest, "order", false);
            if (xnOrder == null)
            {
                xnOrder = xmlRequest.CreateElement("order");
                xnRequest.AppendChild(xnOrder);
            }
            xnDeliveryInfo = Helper.GetChildNode(xnOrder, "delivery_information", false);
            if (xnDeliveryInfo == null)
            {
                xnDeliveryInfo = xmlRequest.CreateElement("delivery_information");
                xnOrder.AppendChild(xnDeliveryInfo);
            }

            // Basic items become elements directly under delivery_information, in list order,
            // after any children already there.
            for (i = 0; i < BasicAddressItems.Count; i++)
            {
                item = (AddressItem)BasicAddressItems[i];
                element = xmlRequest.CreateElement(item.Title);
                element.InnerText = item.UserValue;
                xnDeliveryInfo.AppendChild(element);
            }

            // The address element is created and appended on every call, even when AddressItems is
            // empty, and it follows the basic item elements.
            parentElement = xmlRequest.CreateElement("address");
            xnDeliveryInfo.AppendChild(parentElement);
            for (int j = 0; j < AddressItems.Count; j++)
            {
                AddressItem item1 = (AddressItem)AddressItems[j];
                XmlElement element1 = xmlRequest.CreateElement(item1.Title);
                element1.InnerText = item1.UserValue;
                parentElement.AppendChild(element1);
            }

            for (int j = 0; j < AdditionalAddressItems.Count; j++)
            {
                AddressItem item2 = (AddressItem)AdditionalAddressItems[j];
                // Each additional item becomes an optional_field element with its Id in the id
                // attribute, placed after the address element.
                XmlElement element2 = xmlRequest.CreateElement("optional_field");
                element2.SetAttribute("id", item2.Id);
                element2.InnerText = item2.UserValue;
                xnDeliveryInfo.AppendChild(element2);
            }
        }

        /// <summary>
        /// The three properties return the stored lists themselves; GetAddressData casts every
        /// entry in them to AddressItem.
        /// </summary>
        public System.Collections.ArrayList BasicAddressItems
        {
            get
            {
                return this.basicAddressItems;
            }
        }

        public System.Collections.ArrayList AddressItems
        {
            get
            {
                return this.addressItems;
            }
        }

        public System.Collections.ArrayList AdditionalAddressItems
        {
            get
            {
                return this.additionalAddressItems;
            }
        }

        public void AddBasicAddressItem(AddressItem newItem)
        {
            basicAddressItems.Add(newItem);
        }

        public void AddAddressItem(AddressItem newItem)
        {
            addressItems.Add(newItem);
        }

        public void AddAdditionalAddressItem(AddressItem newItem)
        {
            additionalAddressItems.Add(newItem);
        }
    }
}
