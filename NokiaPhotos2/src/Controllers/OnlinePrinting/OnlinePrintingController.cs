/*
 * Runs online photo print orders against a provider's HTTP service. Provider descriptions are
 * loaded from files or strings. SelectServiceProvider downloads the chosen provider's XML
 * description and parses it into configuration (sizes, qualities, prices, terms) and into the
 * order's customer, delivery and payment forms. StartProcessingOrder then registers the customer
 * and opens a session, and FinishOrder uploads every image and closes it. All state sits in three
 * fields that Clear replaces together, so Init or Clear must run before any other call, and every
 * request is a POST whose XML reply counts as accepted only with status 600.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Nokia.NokiaPhotos.NPResources;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    /// <summary>
    /// Central class for Online Printing Controller
    /// 
    /// Use following sequence:
    /// -Load from file
    /// -set provider
    /// -add images
    /// -print
    /// </summary>
    public class OnlinePrintingController
    {
        /// <summary>
        /// Holds customer, delivery and payment information and the order items. The parse methods
        /// append address fields and payment methods to it, and the HTTP methods read from it to
        /// build request bodies. It is null until Init or Clear runs.
        /// </summary>
        private OrderController m_Order;
        /// <summary>
        /// Holds the loaded service providers, the selected provider and country, and the server
        /// image options. Parsed provider settings such as currency, terms, version and copy limit
        /// are written into its SelectedProvider.
        /// </summary>
        private ConfigurationController m_Config;
        /// <summary>
        /// Tracks status, totals, upload progress and the user-abort flag of the current order.
        /// FinishOrder and AbortOrder coordinate through its Uploading and UserAbort flags.
        /// </summary>
        private OrderInfo m_OrderInfo;

        /// <summary>
        /// Function for initializing this class.
        /// </summary>
        public void Init()
        {
            // Delegates to Clear, so calling Init again discards loaded providers, the selection
            // and the current order.
            Clear();
        }

        public OrderController Order
        {
            get { return m_Order; }
        }

        /// <summary>
        /// Settable, so a caller can supply its own OrderInfo. The parse and session code write
        /// through this property, and the order code uses the backing field, which is the same
        /// object.
        /// </summary>
        public OrderInfo OrderInfo
        {
            get { return m_OrderInfo; }
            set { m_OrderInfo = value; }
        }

        public void SetCustomerInfo(CustomerInfo info)
        {
            // Replaces, rather than merges into, the CustomerInfo that ParseCustomerInfo filled
            // with address fields and that HttpRegistrate later serializes.
            m_Order.CustomerInfo = info;
        }

        public CustomerInfo GetCustomerInfo()
        {
            return m_Order.CustomerInfo;
        }

        public void SetDeliveryInfo(DeliveryInfo info)
        {
            // Replaces the DeliveryInfo that ParseDeliveryInfo filled and that GetStartSessionData
            // later serializes into the start-session request.
            m_Order.DeliveryInfo = info;
        }

        public DeliveryInfo GetDeliveryInfo()
        {
            return m_Order.DeliveryInfo;
        }
        
        /// <summary>
        /// This is little lower level function that reads given xml file data to information used
        /// in printing. This function is used to read data from the provider and from file
        /// </summary>
        /// <param name="fs">filestream, in which the xml data can be</param>
        /// <returns>true if reading file was success</returns>
        private ServerResponse ReadServiceXmlFromString(string strXml)
        {
            // Parses the <response> text cut out by HttpUpdateServiceDescription. It records the
            // status and the optional user message, then stores the configuration version on the
            // selected provider. Each locale-resolved section goes to its own parser, and the
            // parsers write into m_Config and m_Order.
            ServerResponse response = new ServerResponse();
            try
            {
                Helper.WriteEntry("ReadServiceXmlFromString", strXml);

                XmlDocument rootNode = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // downloaded text refers to.
                rootNode.XmlResolver = null;
                rootNode.LoadXml(strXml);
                
                XmlNode xmlResponse = Helper.GetChildNode(rootNode, "response", true);

                //Response status
                response.ResponseCode = Helper.GetAttributeAsInt(xmlResponse, "status", -1);

                //Message to the user
                XmlNode xmlMessage = Helper.GetChildNode(xmlResponse, "message", false);
                // Only the message is optional here. The response root and configure_file are
                // requested with the required flag.
                if (xmlMessage != null)
                    response.MessageToUser = xmlMessage.InnerText;

                //Configuration file (new for 1.2)
                XmlNode xmlConfigFile = Helper.GetChildNode(xmlResponse, "configure_file", true);
                // This version becomes the Service-Version header of the later startsession
                // request. An absent attribute leaves an empty string.
                m_Config.SelectedProvider.Version = Helper.GetAttributeAsString(xmlConfigFile, "version", "");

                // Each section is looked up under configure_file, first in the block for the
                // selected country and then in default_locale. One section can therefore come from
                // the specific locale while another falls back to the default.
                ParseProviderOptions(GetSecondLevelNode(xmlResponse, "provider"));
                ParseImageOptions(GetSecondLevelNode(xmlResponse, "image_options"));
                ParseCustomerInfo(GetSecondLevelNode(xmlResponse, "customer_information"));
                ParseDeliveryInfo(GetSecondLevelNode(xmlResponse, "delivery_information"));
                ParsePaymentInfo(GetSecondLevelNode(xmlResponse, "payment"));
            }
            catch (XmlException xe)
            {
                // Only malformed XML is caught here. Other exceptions from the section parsers
                // propagate, including one from a section passed in as null, and
                // HttpUpdateServiceDescription's general catch reports them as a failed response.
                Helper.WriteEntry("ReadServiceXmlFromString", xe.ToString());
                response.Success = false;
                return response;
            }
            // On the normal path, Success is left as ServerResponse created it.
            return response;
        }

        /// <summary>
        /// <provider>
        ///    <field id="..." type="info">
        ///       <laten />
        ///       kuumetta
        ///    </field>
        ///    <field id="..." type="info">
        ///       <laten1 />
        ///       vilua
        ///    </field>
        /// </provider>
        /// 
        /// xmlData = provider node
        /// strNodename = "field"
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="strNodeName"></param>
        /// <returns></returns>
        private XmlNode GetSecondLevelNode(XmlNode xmlData, string strNodeName)
        {
            // The true flag asks GetRootNode for the country's specific_locale block. When none
            // matches, GetRootNode already returns default_locale, so both searches then scan the
            // same node.
            XmlNode rootNode = GetRootNode(xmlData, true, m_Config.SelectedCountry);
            XmlNodeList childs = rootNode.ChildNodes;
            for (int i = 0; i < childs.Count; i++)
            {
                if (childs.Item(i).Name == strNodeName)
                {
                    return childs.Item(i);
                }
            }
            // Searches default_locale for a section the specific block does not contain. Example:
            // if <provider> exists only under default_locale and <payment> exists in both,
            // provider comes from the default block and payment from the specific one.
            rootNode = GetRootNode(xmlData, false, m_Config.SelectedCountry);
            childs = rootNode.ChildNodes;
            for (int i = 0; i < childs.Count; i++)
            {
                if (childs.Item(i).Name == strNodeName)
                {
                    return childs.Item(i);
                }
            }

            // Null is handed on to the section parsers when neither block has the section.
            return null;
        }

        /// <summary>
        /// Get localized or default locale root node
        /// in
        /// <configure_file version="1.3">
        ///	    <default_locale>
        ///		    <provider> 
        ///			    <description lang="fi-FI">...</description>
        ///		    </provider>
        ///	    </default_locale>
        ///	    <specific_locale locale_id="1"> 
        ///		    <provider> 
        ///			    <description lang="fi-FI">...</description>
        ///		    </provider> 
        ///	    </specific_locale>
        /// </configure_file>
        /// 
        /// 
        /// 
        /// Returns:
        /// <default_locale> or <specific_locale>
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="localized"></param>
        /// <param name="cty"></param>
        /// <returns></returns>
        private XmlNode GetRootNode(XmlNode xmlData, bool localized, Country cty)
        {
            // Scans the direct children of <configure_file> once. It remembers the default_locale
            // block and any specific_locale whose locale_id equals the country's LocaleCode, and
            // when several match, the last one in document order wins.
            XmlNode locNode = null;
            XmlNode defNode = null;

            XmlNode cfg = Helper.GetChildNode(xmlData, "configure_file", true);
            for (int i = 0; i < cfg.ChildNodes.Count; i++)
            {
                XmlNode child = cfg.ChildNodes.Item(i);
                if (child.Name == "default_locale")
                {
                    defNode = child;
                }
                if (child.Name == "specific_locale")
                {
                    for (int j = 0; j < child.Attributes.Count; j++)
                    {
                        // The values are compared as exact strings, so a locale_id of "01" does
                        // not match a LocaleCode of "1".
                        if (child.Attributes.Item(j).Name == "locale_id" && child.Attributes.Item(j).Value == cty.LocaleCode)
                        {
                            locNode = child;
                        }
                    }
                }
            }

            // Example: localized=true with a block whose locale_id="1" and a LocaleCode of "1"
            // returns that block. With localized=false, or with no match, default_locale is
            // returned, which is null if the file has none.
            if (localized && locNode != null) return locNode;
            return defNode;
        }

        /// <summary>
        /// Parse Customer Information from Server Configuration File
        /// </summary>
        /// <param name="xmlCustomerInfo"></param>
        private void ParseCustomerInfo(XmlNode xmlCustomerInfo)
        {
            // Each child of customer_information becomes one or more AddressItems. Children of
            // <address> become basic items tagged with SubId "address". <field> children of
            // additional_customer_information become typed additional items. Any other non-comment
            // element becomes a basic item named after its tag.
            for (int i = 0; i < xmlCustomerInfo.ChildNodes.Count; i++)
            {
                XmlNode node = xmlCustomerInfo.ChildNodes.Item(i);
                if (node.Name == "address")
                {
                    //Fixed Address Items
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        // Every child of <address> is taken whatever its name, and the element
                        // name becomes the item Id. For example, <street mandatory="1"/> gives Id
                        // "street" with Mandatory "1".
                        XmlNode subNode = node.ChildNodes.Item(j);
                        AddressItem item = new AddressItem();
                        item.SubId = "address";
                        item.Id = subNode.Name;
                        item.Mandatory = Helper.GetAttributeAsString(subNode, "mandatory", "");
                        item.Hide = Helper.GetAttributeAsString(subNode, "hide", "");

                        m_Order.CustomerInfo.AddBasicCustomerInfo(item);
                    }
                }
                else if (node.Name == "additional_customer_information")
                {
                    //Additional customer information
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        XmlNode subNode = node.ChildNodes.Item(j);
                        // Only <field> elements are read, and other children of the additional
                        // block are ignored.
                        if (subNode.Name == "field")
                        {
                            string strType = Helper.GetAttributeAsString(subNode, "type", "");

                            AddressItem item = new AddressItem();
                            item.Id = Helper.GetAttributeAsString(subNode, "id", "");
                            item.Mandatory = Helper.GetAttributeAsString(subNode, "mandatory", "");
                            item.Hide = Helper.GetAttributeAsString(subNode, "hide", "");

                            // For customer queries, the length limits and the secret flag come
                            // from the nested <entry> element. ParseDeliveryInfo reads them from
                            // attributes of <field> itself.
                            if (strType == "query")
                            {
                                item.Type = AddressItem.ENPAddressItemType.Text;

                                for (int k = 0; k < subNode.ChildNodes.Count; k++)
                                {
                                    XmlNode child = subNode.ChildNodes.Item(k);
                                    if (child.Name == "title")
                                    {
                                        item.Title = child.InnerText;
                                    }
                                    else if (child.Name == "entry")
                                    {
                                        item.Min = Helper.GetAttributeAsString(child, "min", "");
                                        item.Max = Helper.GetAttributeAsString(child, "max", "");
                                        item.Secret = Helper.GetAttributeAsString(child, "secret", "");
                                    }
                                }
                            }
                            else if (strType == "option")
                            {
                                // A selection field collects each <option> child's text, in
                                // document order, as its choices.
                                item.Type = AddressItem.ENPAddressItemType.Selection;

                                for (int k = 0; k < subNode.ChildNodes.Count; k++)
                                {
                                    XmlNode child = subNode.ChildNodes.Item(k);
                                    if (child.Name == "title")
                                    {
                                        item.Title = child.InnerText;
                                    }
                                    else if (child.Name == "option")
                                    {
                                        item.AddOption(child.InnerText);
                                    }
                                }
                            }
                            // A field whose type is neither query nor option is still added. It
                            // has only Id, Mandatory and Hide set, and its Type stays as
                            // AddressItem created it.
                            m_Order.CustomerInfo.AddAdditionalCustomerInfo(item);
                        }
                    }
                }
                else if (node.NodeType != XmlNodeType.Comment)
                {
                    // Comment nodes are skipped at this level, so XML comments directly inside
                    // customer_information do not become fields.
                    AddressItem item = new AddressItem();
                    item.Id = node.Name;
                    item.Mandatory = Helper.GetAttributeAsString(node, "mandatory", "");
                    item.Hide = Helper.GetAttributeAsString(node, "hide", "");

                    m_Order.CustomerInfo.AddBasicCustomerInfo(item);
                }
            }
        }

        /// <summary>
        /// Parse ProviderOptions from Server Configuration File
        /// </summary>
        /// <param name="xmlProvider"></param>
        private void ParseProviderOptions(XmlNode xmlProvider)
        {
            //Fetch Terms and conditions
            XmlNode item = Helper.GetChildNode(xmlProvider, "tac", false);
            // Terms and conditions are stored twice: on OrderInfo for the current order, and on
            // the selected provider together with its title and show time.
            if (item != null)
            {
                OrderInfo.TermsAndConditions = item.InnerText;
                m_Config.SelectedProvider.TacMessage = item.InnerText;
                // When <tac> has no show attribute, the provider gets 5 as TacShowTime.
                m_Config.SelectedProvider.TacShowTime = Helper.GetAttributeAsInt(item, "show", 5);
                m_Config.SelectedProvider.TacTitle = Helper.GetAttributeAsString(item, "title", "");
            }

            //Fetch Currency symbol
            item = Helper.GetChildNode(xmlProvider, "currency_symbol", false);
            // Without <currency_symbol>, the provider keeps the Currency it already had. That
            // symbol is later appended to order totals and passed to the order log.
            if (item != null)
            {
                m_Config.SelectedProvider.Currency = item.InnerText;
            }
        }

        /// <summary>
        /// Parse Delivery Information from server configuration file
        /// </summary>
        /// <param name="xmlDeliveryInfo"></param>
        private void ParseDeliveryInfo(XmlNode xmlDeliveryInfo)
        {
            // Mirrors ParseCustomerInfo for delivery_information, feeding basic and additional
            // shipping items into m_Order.DeliveryInfo.
            for (int i = 0; i < xmlDeliveryInfo.ChildNodes.Count; i++)
            {
                XmlNode node = xmlDeliveryInfo.ChildNodes.Item(i);
                if (node.Name == "address")
                {
                    //Fixed Address Items
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        XmlNode subNode = node.ChildNodes.Item(j);
                        AddressItem item = new AddressItem();
                        item.SubId = "address";
                        item.Id = subNode.Name;
                        item.Mandatory = Helper.GetAttributeAsString(subNode, "mandatory", "");
                        item.Hide = Helper.GetAttributeAsString(subNode, "hide", "");

                        m_Order.DeliveryInfo.AddBasicShippingInfo(item);
                    }
                }
                else if (node.Name == "additional_delivery_information")
                {
                    //Additional customer information
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        XmlNode subNode = node.ChildNodes.Item(j);
                        if (subNode.Name == "field")
                        {
                            string strType = Helper.GetAttributeAsString(subNode, "type", "");

                            AddressItem item = new AddressItem();
                            item.Id = Helper.GetAttributeAsString(subNode, "id", "");
                            item.Mandatory = Helper.GetAttributeAsString(subNode, "mandatory", "");
                            item.Hide = Helper.GetAttributeAsString(subNode, "hide", "");

                            // Unlike the customer form, a delivery query carries min, max and
                            // secret as attributes on <field> itself, and missing ones become
                            // empty strings.
                            if (strType == "query")
                            {
                                item.Type = AddressItem.ENPAddressItemType.Text;
                                item.Min = Helper.GetAttributeAsString(subNode, "min", "");
                                item.Max = Helper.GetAttributeAsString(subNode, "max", "");
                                item.Secret = Helper.GetAttributeAsString(subNode, "secret", "");

                                for (int k = 0; k < subNode.ChildNodes.Count; k++)
                                {
                                    XmlNode child = subNode.ChildNodes.Item(k);
                                    if (child.Name == "title")
                                    {
                                        item.Title = child.InnerText;
                                    }
                                }
                            }
                            else if (strType == "option")
                            {
                                item.Type = AddressItem.ENPAddressItemType.Selection;

                                for (int k = 0; k < subNode.ChildNodes.Count; k++)
                                {
                                    XmlNode child = subNode.ChildNodes.Item(k);
                                    if (child.Name == "title")
                                    {
                                        item.Title = child.InnerText;
                                    }
                                    else if (child.Name == "option")
                                    {
                                        item.AddOption(child.InnerText);
                                    }
                                }
                            }
                            // As with customer fields, an untyped <field> is still added with only
                            // its id and flags.
                            m_Order.DeliveryInfo.AddAdditionalShippingInfo(item);
                        }
                    }
                }
                else if (node.NodeType != XmlNodeType.Comment)
                {
                    // Any other non-comment element becomes a basic shipping item named after its
                    // tag.
                    AddressItem item = new AddressItem();
                    item.Id = node.Name;
                    item.Mandatory = Helper.GetAttributeAsString(node, "mandatory", "");
                    item.Hide = Helper.GetAttributeAsString(node, "hide", "");

                    m_Order.DeliveryInfo.AddBasicShippingInfo(item);
                }
            }
        } 

        /// <summary>
        /// Parse Payment Information from server configuration file
        /// </summary>
        /// <param name="xmlPayment"></param>
        private void ParsePaymentInfo(XmlNode xmlPayment)
        {
            //Attemmpt to get a node <invoice ...
            XmlNode item = Helper.GetChildNode(xmlPayment, "invoice", false);
            // Each of the three payment methods is built only when its element exists. It is
            // registered only when its supported attribute is exactly "1", so "0", "true" or a
            // missing attribute leave it out.
            if (item != null)
            {
                PaymentMethod okInvoice = new Invoice();
                okInvoice.PaymentId = Helper.GetAttributeAsString(item, "id", "");
                string status = Helper.GetAttributeAsString(item, "supported", "");
                if (status == "1") m_Order.Payment.AddPayment(okInvoice);
            }
            //Attempt to get <credit_cerd ...
            item = Helper.GetChildNode(xmlPayment, "credit_card", false);
            if (item != null)
            {
                CreditCard okCC = new CreditCard();
                okCC.PaymentId  = Helper.GetAttributeAsString(item, "id", "");
                // Each child of <credit_card> contributes its inner text as one accepted card
                // name, in document order.
                for (int i = 0 ; i < item.ChildNodes.Count ; i++)
                {
                    XmlNode card = item.ChildNodes.Item(i);
                    string cardName = card.InnerText;
                    okCC.AddNewCard(cardName);
                }
                string status = Helper.GetAttributeAsString(item, "supported", "");
                if (status == "1") m_Order.Payment.AddPayment(okCC);
            }
            //Attempt to get <pay_when_pickup id="224" supported="1">
            item = Helper.GetChildNode(xmlPayment, "pay_when_pickup", false);
            if (item != null)
            {
                // Pickup keeps only its id and is registered under the same supported rule as
                // invoice and credit card.
                PaymentMethod okPickup = new Pickup();
                okPickup.PaymentId = Helper.GetAttributeAsString(item, "id", "");
                XmlNode shop = Helper.GetChildNode(item, "shop_info", false);
                if (shop != null)
                {
                    for (int i = 0; i < shop.ChildNodes.Count; i++)
                    {
                        XmlNode store = shop.ChildNodes.Item(i);
                        string strValue = store.InnerText;
                    }
                }
                string status = Helper.GetAttributeAsString(item, "supported", "");
                if (status == "1") m_Order.Payment.AddPayment(okPickup);
            }

            //<additional_payment_information>
            item = Helper.GetChildNode(xmlPayment, "additional_payment_information", false);
            // Additional payment fields are added whenever the block exists. Each gets its id,
            // title and a Mandatory flag that falls back to "0" rather than the empty string the
            // address parsers use.
            if (item != null)
            {
                for (int i = 0 ; i < item.ChildNodes.Count ; i++)
                {
                    XmlNode subNode = item.ChildNodes.Item(i);
		            if (subNode.Name=="field")
		            {
			            AddressItem okField = new AddressItem();
			            okField.Id = Helper.GetAttributeAsString(subNode, "id", "");
			            okField.Mandatory = Helper.GetAttributeAsString(subNode, "mandatory", "0");
			            XmlNode okTitle = Helper.GetChildNode(subNode, "title", false);
			            okField.Title = okTitle.InnerText;
			            //entry? on nyt vain lk_credit_card 
			            m_Order.Payment.AddAdditionalField(okField);
		            }
                }
            }
        }

        /// <summary>
        /// Parse Image Options from server configuration file
        /// </summary>
        /// <param name="xmlImgOpt"></param>
        private void ParseImageOptions(XmlNode xmlImgOpt)
        {
            // Walks image_options once. copies, size_list, quality_list and price_list are
            // independent sections, and sizes and qualities are registered by their id_sp
            // attribute with the element text as the display name.
            for (int i = 0; i < xmlImgOpt.ChildNodes.Count; i++)
            {
                XmlNode node = xmlImgOpt.ChildNodes.Item(i);
                if (node.Name == "copies")
                {
                    // -1 doubles as the not-present marker, so MaxCopies changes only when a max
                    // attribute yields some other value.
                    int max = Helper.GetAttributeAsInt(node, "max", -1);
                    if (max != -1) m_Config.SelectedProvider.MaxCopies = max;
                }

                if (node.Name == "size_list")
                {
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        // Entries without an id_sp attribute are skipped. The text becomes the
                        // name that AvailablePrintSizes lists and AddItemToOrder converts back.
                        string id = Helper.GetAttributeAsString(node.ChildNodes[j], "id_sp", "");
                        string name = node.ChildNodes[j].InnerText;
                        if (id != "" && name != null)
                        {
                            m_Config.GetServerImageOptions().AddImageSize(id, name);
                        }
                    }
                }
                if (node.Name == "quality_list")
                {
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        // Qualities follow the same rule: an id_sp is required, and the element
                        // text is the clear text later offered by AvailablePaperTypes.
                        string id = Helper.GetAttributeAsString(node.ChildNodes[j], "id_sp", "");
                        string name = node.ChildNodes[j].InnerText;
                        if (id != "" && name != null)
                        {
                            m_Config.GetServerImageOptions().AddImageQuality(id, name);
                        }
                    }
                }
                if (node.Name == "price_list")
                {
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        XmlNode itemNode = node.ChildNodes.Item(j);
                        string price = Helper.GetAttributeAsString(itemNode, "price", "");
                        // Price entries without a price attribute are skipped, and the price stays
                        // a string at this point.
                        if (price != "")
                        {
                            // Relies on position, not names: the entry's first child is the size
                            // and its next sibling is the quality, and each contributes the value
                            // of its first attribute. Example: an entry with price="0.40" whose
                            // children are a size with id_sp="s1" and a quality with id_sp="q2"
                            // records "0.40" for the pair s1/q2.
                            XmlNode size = itemNode.FirstChild;
                            string sizeId = size.Attributes.Item(0).Value;
                            XmlNode quality = size.NextSibling;
                            string qId = quality.Attributes.Item(0).Value;
                            m_Config.GetServerImageOptions().AddImagePrice(sizeId, qId, price);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attemp to get locale information from xml and add it to request xml document (v1.3)
        /// </summary>
        /// <param name="xmlRequest">Request xml document</param>
        private void GetLocaleData(XmlDocument xmlRequest, Country cty)
        {
            // Appends <locale_id> under the request/order path obtained through
            // GetOrCreateChildNode. GetStartSessionData calls it before the delivery, payment and
            // item data are added.
            XmlNode requestNode = null;
            XmlNode orderNode = null;
            XmlNode locNode;

            requestNode = Helper.GetOrCreateChildNode(xmlRequest, xmlRequest, "request");
            orderNode = Helper.GetOrCreateChildNode(xmlRequest, requestNode, "order");

            locNode = xmlRequest.CreateElement("locale_id");
            // The locale sent with the order is the country's LocaleCode, or "9" when it has none.
            locNode.InnerText = cty.LocaleCode != "" ? cty.LocaleCode : "9";
            orderNode.AppendChild(locNode);
        }

        /// <summary>
        /// Clear variables
        /// </summary>
        public void Clear()
        {
            // Replaces all three state objects at once, dropping loaded providers, the selected
            // provider and country, parsed image options and the order. The sequence in the class
            // summary begins after this.
            m_Order = new OrderController();
            m_Config = new ConfigurationController();
            m_OrderInfo = new OrderInfo();
        }

        /// <summary>
        /// Return OnlinePrinting normal selectable and displayable price for a item selected in printing and paper type.
        /// </summary>
        /// <param name="PrintSize">Printing Size id of OP interface. Differs from provider</param>
        /// <param name="PaperType">Paper Type id of OP interface. Differs from provider</param>
        /// <returns></returns>
        public double GetPriceForItem(string PrintSize, string PaperType)
        {
            // Delegates to the selected provider, and AvailablePaperTypes treats a result of -1 as
            // no price for that combination.
            return m_Config.SelectedProvider.GetPriceForItem(PrintSize, PaperType);
        }

        /// <summary>
        /// Open file and read it.
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public bool AddServiceProviderFromFile(string strFileName)
        {
            // The whole file is read and decoded as UTF-8 whatever its declared encoding. I/O
            // errors, such as a missing file, are not caught here.
            byte[] data = System.IO.File.ReadAllBytes(strFileName);
            System.Text.UTF8Encoding u8 = new System.Text.UTF8Encoding();
            string strXml = u8.GetString(data);

            return AddServiceProviderFromString(strXml);
        }

        public bool AddServiceProviderFromString(string strServiceDescription)
        {
            // A provider is added to m_Config only when ReadFromString accepts the description, so
            // false means nothing changed.
            ServiceProvider provider = new ServiceProvider();
            if (provider.ReadFromString(strServiceDescription))
            {
                m_Config.AddServiceProvider(provider);
                return true;
            }
            return false;
        }
        
        public ServiceProvider SelectedProvider
        {
            get
            {
                return m_Config.SelectedProvider;
            }
        }

        public ServerResponse SelectServiceProvider(ServiceProvider provider, Country country)
        {
            // Selection comes first because ReadServiceXmlFromString writes into
            // m_Config.SelectedProvider and picks locale blocks by m_Config.SelectedCountry.
            m_Config.SelectServiceProvider(provider, country);
            
            //Get new service description from the server. 
            ServerResponse response = HttpUpdateServiceDescription(provider, country);
            // When the download or parse fails, the stored customer and delivery information are
            // not loaded, but the selection above stays in place.
            if (!response.Success) return response;
            
            //Load order and delivery configurations
            m_Order.CustomerInfo.LoadCustomerInformation(m_Config.SelectedProvider.ServiceId);
            m_Order.DeliveryInfo.LoadShippingInformation(m_Config.SelectedProvider.ServiceId);

            return response;
        }

        /// <summary>
        /// Order Processing information
        /// </summary>
        /// <returns></returns>
        public ServerResponse StartProcessingOrder()
        {
            // Runs the two server steps that must come before uploading. Registration stores the
            // customer id on the provider, and startsession sends that id and returns the session
            // id and order total. On success, OrderInfo stays in Started status.
            ServerResponse response = new ServerResponse();
            ServiceProvider provider = m_Config.SelectedProvider;
            // Resetting OrderInfo first keeps the totals and messages of an earlier attempt out of
            // this one.
            this.OrderInfo.Clear();
            this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Started;

            //Registrate User
            response = HttpRegistrate(m_Config.SelectedProvider);
            if (!response.Success)
            {
                this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Failed;
                return response;
            }

            // HttpStartSession sends provider.CustomerId as User-Id, so it runs only after
            // registration has succeeded and set it.
            response = HttpStartSession(provider);
            if (!response.Success)
            {
                this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Failed;
                return response;
            }
            
            return response;
        }

        /// <summary>
        /// Call this after user has been prossesed successfully.
        /// Function will upload file per file to the server and close the session
        /// </summary>
        /// <param name="bAbort"></param>
        /// <returns></returns>
        public ServerResponse FinishOrder(bool bAbort)
        {
            // Uploads each image option of each order item, then closes the session. The status it
            // leaves in OrderInfo is Finished, Failed or UserAborted.
            ServerResponse response = new ServerResponse();
            ServiceProvider provider = m_Config.SelectedProvider;
            // Recorded before any early return, so OrderInfo carries the image count even for an
            // aborted order.
            this.OrderInfo.ImagesToSend = m_Order.ImagesToSend();

            // An abort requested up front closes the session with Abort: true and returns a fresh
            // response, and the close result is not checked.
            if (bAbort)
            {
                HttpCloseSession(provider, true);
                this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.UserAborted;
                return response;
            }

            // While Uploading is true, AbortOrder only raises UserAbort instead of closing the
            // session, which leaves the close to this method.
            this.OrderInfo.Uploading = true;
            // UserAbort is checked only between order items, so an abort during an item still lets
            // that item's remaining uploads run.
            for (int i = 0; i < m_Order.OrderItems.Count && !this.OrderInfo.UserAbort; i++)
            {
                OrderItem item = (OrderItem)m_Order.OrderItems[i];
                this.OrderInfo.CurrentItemUrl = item.ItemUrl;
                for (int j = 0; j < item.ImageOptions.Count; j++)
                {
                    SelectedImageOptions option = (SelectedImageOptions)item.ImageOptions[j];
                    // The same local file at ItemUrl is sent once per selected option, each time
                    // with that option's FakeFileName as File-Id. Example: an item with two
                    // options, 10x15 and 13x18, makes two uploads of one file under two different
                    // File-Ids.
                    response = HttpUploadImages(provider, option.FakeFileName, item.ItemUrl);
                    if (!response.Success)
                    {
                        this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Failed;
                        this.OrderInfo.Uploading = false;
                        // A failed upload closes the session with Abort: true, and the response
                        // returned is the upload failure, not the close result.
                        HttpCloseSession(provider, true);
                        return response;
                    }
                    // Progress is reported once per uploaded option and once more after the
                    // closing request.
                    this.OrderInfo.ReportProgress();
                }
            }

            // Cleared before closing, so no item still appears as the current one.
            this.OrderInfo.CurrentItemUrl = "";
            if (!this.OrderInfo.UserAbort)
            {
                // Abort: false asks the server to complete the order, and only this path leads to
                // Finished status.
                response = HttpCloseSession(provider, false);
                this.OrderInfo.ReportProgress();
                if (!response.Success)
                {
                    this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Failed;
                    this.OrderInfo.Uploading = false;
                    return response;
                }

                // The order is written to the local log only after the server has accepted the
                // close.
                this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.Finished;
                this.OrderInfo.Uploading = false;

                // Auto save this to log
                SaveOrderToLog();

            }
            else
            {
                // An abort noticed during uploading closes the session with Abort: true and
                // returns that close response.
                response = HttpCloseSession(provider, true);
                this.OrderInfo.Status = Nokia.NokiaPhotos.Controllers.OnlinePrinting.OrderInfo.ENPOrderStatus.UserAborted;
                this.OrderInfo.Uploading = false;
            }
            return response;
        }

        public void SaveOrderToLog()
        {
            // The log file name comes from the local time in the sortable "s" pattern with ':' and
            // '-' removed, which gives names of the form yyyyMMddTHHmmss.xml.
            CreateDirectory();
            DateTime now = DateTime.Now;
            string Filename = now.ToString("s") + ".xml";
            Filename = Filename.Replace(":", "");
            Filename = Filename.Replace("-", "");
            string path = System.Windows.Forms.Application.LocalUserAppDataPath;
            // The OpLog folder takes the place of the product version text in
            // LocalUserAppDataPath, so the log path does not depend on the version.
            // CreateDirectory builds the same path first.
            path = path.Replace(System.Windows.Forms.Application.ProductVersion, "OpLog");

            m_Order.SaveOrderToLog(path + "\\" + Filename, this.OrderInfo, m_Config.GetServerImageOptions(), SelectedProvider.Currency);  
        }


        public void CreateDirectory()
        {
            // Creates two folders: the app-data path with the version text removed, and then the
            // OpLog folder that SaveOrderToLog writes into.
            string path = System.Windows.Forms.Application.LocalUserAppDataPath;
            path = path.Replace(System.Windows.Forms.Application.ProductVersion, "");

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            
            path = System.Windows.Forms.Application.LocalUserAppDataPath;
            path = path.Replace(System.Windows.Forms.Application.ProductVersion, "OpLog");

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
        }

        public void AbortOrder()
        {
            // During an upload, only the flag is set, and FinishOrder's loop sees it between items
            // and closes the session itself. Otherwise the session is closed at once with Abort:
            // true and the result is ignored.
            if (this.OrderInfo.Uploading)
            {
                this.OrderInfo.UserAbort = true;
                return;
            }

            ServiceProvider provider = m_Config.SelectedProvider;
            HttpCloseSession(provider, true);
        }

        public void NewOrder()
        {
            m_Order.NewOrder();
        }

        public void AddItemToOrder(string useurl, string origurl, string printsize, string papertype, int copies)
        {
            // The strings are the clear-text names offered by AvailablePrintSizes and
            // AvailablePaperTypes. The selected provider converts them to its size and quality
            // objects before the item is stored.
            ImageSize size = m_Config.SelectedProvider.TextToImageSize(printsize);
            ImageQuality quality = m_Config.SelectedProvider.TextToImageQuality(papertype);
            m_Order.AddItemToOrder(useurl, origurl, size, quality, copies);
        }

        public List<string> ServiceProviders
        {
            get
            {
                // Builds a new list of ServiceIds on each get, in m_Config's order, so changing
                // the list does not affect the providers.
                List<string> services = new List<string>();

                foreach (ServiceProvider p in m_Config.ServiceProviders)
                {
                    services.Add(p.ServiceId);
                }

                return services;
            }
        }

        #region *** HTTP USABLE FUNCTIONS ***
        /// <summary>
        /// Close estabilished connection and session
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="abort">True if print order will be aborted</param>
        /// <returns></returns>
        private ServerResponse HttpCloseSession(ServiceProvider provider, bool abort)
        {
            // Closes the session named by provider.SessionId. The request has no body, only
            // headers, and its Abort header chooses between completing and cancelling the order.
            ServerResponse result = new ServerResponse();
            string strResult = "";

            byte[] bytes = new byte[0];

            HttpWebRequest httpreq = (HttpWebRequest)WebRequest.Create(provider.ServerAddress);
            httpreq.Method = "POST";
            httpreq.Headers.Add("Request-Type: closesession");
            httpreq.Headers.Add("Service-Id: " + provider.ServiceId);
            httpreq.Headers.Add("Session-Id: " + provider.SessionId);
            httpreq.Headers.Add("User-Id: " + provider.CustomerId);
            httpreq.Headers.Add("Phone-Type: PC");
            if (abort) httpreq.Headers.Add("Abort: true");
            else httpreq.Headers.Add("Abort: false");
            httpreq.ContentLength = 0;
            httpreq.ContentType = "application/isf";
            httpreq.UserAgent = "ISFPrintProtocol0.91";
            httpreq.AllowAutoRedirect = true;

            try
            {
                Stream reqStream = httpreq.GetRequestStream();
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();

                HttpWebResponse httpres = (HttpWebResponse)httpreq.GetResponse();
                using (StreamReader sr = new StreamReader(httpres.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    // ParseServerResponse turns any status other than 600 into a failed response
                    // carrying the server's message.
                    result = ParseServerResponse(strResult);
                    return result;
                }
            }
            catch (WebException we)
            {
                Helper.WriteEntry("HttpCloseSession", we.ToString());
                // Unlike uploads and registration, an HTTP error reply is not read here, and every
                // WebException gives the localized connection message.
                HttpWebResponse expResponse = (HttpWebResponse)we.Response;
                result.Success = false;
                result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                return result;
            }
            catch (Exception e)
            {
                Helper.WriteEntry("HttpCloseSession", e.ToString());
                result.Success = false;
                result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                return result;
            }
        }


        /// <summary>
        /// Upload images to server
        /// </summary>
        /// <param name="provider">Service provider in which the images are sent</param>
        /// <param name="strFileName">Name of the file that is to be transfered</param>
        /// <param name="strNameAndPath">Name AND path that image is located in pc</param>
        /// <returns></returns>
        private ServerResponse HttpUploadImages(ServiceProvider provider, string strFileName, string strNameAndPath)
        {
            // Uploads one image file per request. A normal reply body is read but not parsed, so
            // on success the result stays as it was created.
            ServerResponse result = new ServerResponse();
            string strResult = "";
            // The whole file is loaded into memory, and this read runs outside the try, so a
            // missing or locked file throws to FinishOrder instead of becoming a failed response.
            byte[] reqBody = File.ReadAllBytes(strNameAndPath);

            HttpWebRequest httpreq = (HttpWebRequest)WebRequest.Create(provider.ServerAddress);
            httpreq.Method = "POST";
            httpreq.Headers.Add("Request-Type: upload");
            httpreq.Headers.Add("Service-Id: " + provider.ServiceId);
            httpreq.Headers.Add("Session-Id: " + provider.SessionId);
            // The File-Id header takes the caller's file name while the body comes from the local
            // path. In FinishOrder these are FakeFileName and ItemUrl.
            httpreq.Headers.Add("File-Id: " + strFileName);
            httpreq.Headers.Add("Phone-Type: PC");
            httpreq.ContentLength = reqBody.Length;
            httpreq.ContentType = "application/isf";
            httpreq.UserAgent = "ISFPrintProtocol0.91";
            httpreq.AllowAutoRedirect = true;

            try
            {
                Stream reqStream = httpreq.GetRequestStream();
                reqStream.Write(reqBody, 0, reqBody.Length);
                reqStream.Close();
                HttpWebResponse httpres = (HttpWebResponse)httpreq.GetResponse();
                using (StreamReader sr = new StreamReader(httpres.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    //Nothing to parse .. only 200 if ok.
                }
            }
            catch (WebException we)
            {
                Helper.WriteEntry("HttpUploadImages", we.ToString());
                HttpWebResponse expResponse = (HttpWebResponse)we.Response;
                // An HTTP error that carries a body is parsed for the server's status and message.
                // Without a response object, the localized connection message is used.
                if (expResponse != null)
                {
                    using (StreamReader sr = new StreamReader(expResponse.GetResponseStream()))
                    {
                        strResult = sr.ReadToEnd();
                        sr.Close();

                        result = ParseServerResponse(strResult);
                        return result;
                    }
                }
                else
                {
                    result.Success = false;
                    result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                    return result;
                }
            }
            catch (Exception e)
            {
                // Other failures set Success to false without a user message.
                Helper.WriteEntry("HttpUploadImages", e.ToString());
                result.Success = false;
            }

            return result;
        }


        private ServerResponse ParseServerResponse(string strResult)
        {
            // Reads a generic server reply: the status comes from the document element, Success is
            // cleared when it is not 600, and the text of response/message becomes the user
            // message.
            ServerResponse response = new ServerResponse();
            try
            {
                Helper.WriteEntry("ParseServerResponse", strResult);
                
                // Applies the same user_id rewrite by DirtyLittleHack that registration replies
                // get before loading.
                strResult = DirtyLittleHack(strResult);
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.XmlResolver = null;
                xmlResult.LoadXml(strResult);

                response.ResponseCode = Helper.GetAttributeAsInt(xmlResult.DocumentElement, "status", -1);
                // Any status other than 600, including the -1 fallback used when status cannot be
                // read, marks failure. For 600, Success stays as created.
                if(response.ResponseCode != 600) response.Success = false;
                XmlNode resultNode = Helper.GetChildNode(xmlResult, "response", true);
                XmlNode msgNode = Helper.GetChildNode(resultNode, "message", true);
                response.MessageToUser = msgNode.InnerText;

                return response;
            }
            catch (Exception e)
            {
                // Any exception while loading or reading the reply yields a failed response
                // without a message.
                response.Success = false;
                return response;
            }
        }

        /// <summary>
        /// Gather the document from all sides.
        /// </summary>
        /// <returns></returns>
        private byte[] GetStartSessionData()
        {
            // Builds the startsession body. It starts from a <request> root, adds the locale,
            // delivery address, payment data and one block per order item, and serializes the
            // result to a UTF-8 byte array.
            XmlDocument xmlRequest = new XmlDocument();
            xmlRequest.CreateXmlDeclaration("1.0", "utf-8", "no");
            XmlElement xmlRoot = xmlRequest.CreateElement("request");
            xmlRequest.AppendChild(xmlRoot);

            GetLocaleData(xmlRequest, m_Config.SelectedCountry);
            m_Order.DeliveryInfo.GetAddressData(xmlRequest);
            m_Order.Payment.GetPaymentData(xmlRequest);

            // Every order item adds its own data, in the order the items were added.
            for (int i = 0; i < m_Order.OrderItems.Count; i++)
            {
                OrderItem item = (OrderItem)m_Order.OrderItems[i];
                item.GetOrderData(xmlRequest);
            }

            // Saving through a StringWriter writes a UTF-16 encoding declaration, because a string
            // holds UTF-16 text, so the replace below must run before the bytes are produced.
            StringBuilder sb = new StringBuilder();
            TextWriter stringWriter = new StringWriter(sb);
            xmlRequest.Save(stringWriter);
            string sxml = sb.ToString();

            // Declare the encoding as UTF-8 instead of UTF-16
            sxml = sxml.Replace("encoding=\"utf-16", "encoding=\"utf-8");
            byte[] buffer = Helper.StringToUTF8ByteArray(sxml);

            return buffer;
        }

        private ServerResponse HttpRegistrate(ServiceProvider provider)
        {
            // Registers the customer. The request holds the customer address data, and the reply
            // must have status 600 and a user_id element whose id becomes provider.CustomerId. On
            // success, the provider is written to the registry.
            ServerResponse result = new ServerResponse();
            string strResult = "";
            
            XmlDocument xmlRequest = new XmlDocument();
			xmlRequest.CreateXmlDeclaration("1.0", "utf-8", "no");
			XmlElement xmlRoot = xmlRequest.CreateElement("request");
			xmlRequest.AppendChild(xmlRoot);

            m_Order.CustomerInfo.GetAddressData(xmlRequest);

			StringBuilder sb = new StringBuilder();
			TextWriter stringWriter = new StringWriter(sb);
			xmlRequest.Save(stringWriter);
			string sxml = sb.ToString();

            // Declare the encoding as UTF-8 instead of UTF-16
            sxml = sxml.Replace("encoding=\"utf-16", "encoding=\"utf-8");

            // Only the length of the request is logged, not the customer details it holds.
            Helper.WriteEntry("HttpRegistrate", "Registration request of " + sxml.Length + " characters");

			byte[] reqBody = Helper.StringToUTF8ByteArray(sxml);

			HttpWebRequest httpreq = (HttpWebRequest)WebRequest.Create(provider.ServerAddress);
			httpreq.Method = "POST";
			httpreq.Headers.Add("Request-Type: registrate");
            httpreq.Headers.Add("Service-Id: " + provider.ServiceId);
            httpreq.Headers.Add("Phone-Type: PC");
            // User-Id carries the current CustomerId, which may be empty before any registration
            // has succeeded.
            httpreq.Headers.Add("User-Id: " + provider.CustomerId);
			httpreq.ContentLength = reqBody.Length;
			httpreq.ContentType = "application/isf";
			httpreq.UserAgent = "ISFPrintProtocol0.91";
			httpreq.AllowAutoRedirect = true;

			try
			{
				Stream reqStream = httpreq.GetRequestStream();
				reqStream.Write(reqBody, 0, reqBody.Length);
				reqStream.Flush();
				reqStream.Close();
				
                HttpWebResponse httpres = (HttpWebResponse)httpreq.GetResponse();
                using (StreamReader sr = new StreamReader(httpres.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    // ParseRegistrateResult sets provider.CustomerId as a side effect before
                    // WriteToRegistry persists the provider.
                    result = ParseRegistrateResult(provider, strResult);
                    if (result.Success)
                    {
                        provider.WriteToRegistry();
                        return result;
                    }
                }
			}
			catch (WebException we)
			{
                Helper.WriteEntry("HttpRegistrate", we.ToString());
                // An HTTP error reply is still parsed so the server's message reaches the user,
                // but this path never writes the registry.
                HttpWebResponse expResponse = (HttpWebResponse)we.Response;
				if (expResponse == null)
				{
					result.Success = false;
                    result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
					return result;
				}

                using (StreamReader sr = new StreamReader(expResponse.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    //Parse response
                    result = ParseRegistrateResult(provider, strResult);
                    return result;
                }
			}
			catch(Exception e)
			{
                Helper.WriteEntry("HttpRegistrate", e.ToString());
                result.Success = false;
                result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
				return result;
			}

            // Reached when a normal reply does not parse or lacks status 600.
            result.Success = false;
			return result;
        }

        /// <summary>
        /// Welcome to the hack! Was too lazy to try find why copy_serv does 
        /// not accept a tangent as a closing symbol.
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        private string DirtyLittleHack(string strOrig)
        {
            // BAD HACK
            int ix = strOrig.IndexOf("user_id ");
            // Inserts '/' before the first '>' that follows the first "user_id ", so the element
            // closes itself, unless a '/' comes first. Example: <user_id id="7"> becomes <user_id
            // id="7"/>, and <user_id id="7"/> is returned as it is. Text without "user_id " is
            // untouched.
            if (ix != -1)
            {
                for (int i = ix; i < strOrig.Length; i++)
                {
                    if (strOrig[i] == '/') return strOrig;
                    if (strOrig[i] == '>')
                    {
                        string strMod = strOrig.Insert(i, "/");
                        return strMod;
                    }
                }
            }

            // BAD HACK OVER
            return strOrig;
        }

        /// <summary>
        /// Parses a registration reply after the user_id rewrite. Only a 600 status leads on to
        /// reading response/user_id, whose id attribute becomes the provider's CustomerId.
        /// </summary>
        private ServerResponse ParseRegistrateResult(ServiceProvider provider, string strResult)
        {
            ServerResponse response = new ServerResponse();
            try
            {
                Helper.WriteEntry("ParseRegistrateResult", strResult);

                strResult = DirtyLittleHack(strResult);
                string strCustomerId;
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.XmlResolver = null;
                xmlResult.LoadXml(strResult);

                response.ResponseCode = Helper.GetAttributeAsInt(xmlResult.DocumentElement, "status", -1);
                // For any other status, the server's message is returned and CustomerId is left
                // unchanged.
                if (response.ResponseCode != 600)
                {
                    response.Success = false;
                    XmlNode resultNode = Helper.GetChildNode(xmlResult, "response", true);
                    XmlNode msgNode = Helper.GetChildNode(resultNode, "message", true);
                    response.MessageToUser = msgNode.InnerText;
                    return response;
                }

                XmlNode resultNode1 = Helper.GetChildNode(xmlResult, "response", true);

                XmlNode customer_id = Helper.GetChildNode(resultNode1, "user_id", true);
                strCustomerId = Helper.GetAttributeAsString(customer_id, "id", "");
                // An absent id attribute stores an empty CustomerId.
                provider.CustomerId = strCustomerId;

                return response;
            }
            catch (Exception e)
            {
                Helper.WriteEntry("ParseRegistrateResult", e.ToString());
                response.Success = false;
                return response;
            }
        }

        private ServerResponse ParseStartSessionResult(ServiceProvider provider, string strResult)
        {
            // Parses the startsession reply into provider.SessionId and into the order id, totals
            // and provider message on OrderInfo.
            ServerResponse response = new ServerResponse();
            try
            {
                Helper.WriteEntry("ParseStartSessionResult", strResult);
                // These values are reset first, so any failure leaves an empty session id and a
                // zero total.
                provider.SessionId = "";
                this.OrderInfo.TotalAsString = "";
                this.OrderInfo.TotalAsDouble = 0;
                string strValue;

                XmlDocument xmlResult = new XmlDocument();
                xmlResult.XmlResolver = null;
                xmlResult.LoadXml(strResult);
                
                response.ResponseCode = Helper.GetAttributeAsInt(xmlResult.DocumentElement, "status", -1);
                // For a status other than 600, only the optional server message is copied.
                if (response.ResponseCode != 600)
                {
                    XmlNode xmlRespNode = Helper.GetChildNode(xmlResult, "response", false);
                    if (xmlRespNode != null)
                    {
                        XmlNode msgNode = Helper.GetChildNode(xmlRespNode, "message", false);
                        if (msgNode != null)
                        {
                            response.MessageToUser = msgNode.InnerText;
                        }
                    }
                    return response;
                }

                // Scans the document's children for <response>, and its direct children for
                // session_id and receipt in either order.
                for (int i = 0; i < xmlResult.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlResult.ChildNodes.Item(i);
                    if (node.Name == "response")
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            XmlNode childNode = node.ChildNodes.Item(j);
                            if (childNode.Name == "session_id")
                            {
                                strValue = Helper.GetAttributeAsString(childNode, "id", "");
                                provider.SessionId = strValue;
                            }
                            else if (childNode.Name == "receipt")
                            {
                                this.OrderInfo.OrderId = Helper.GetAttributeAsString(childNode, "order", "");
                                strValue = Helper.GetAttributeAsString(childNode, "sum", "");
                                // The sum is parsed with the invariant culture, so "12.50" is 12.5
                                // whatever the PC's locale. A missing sum makes the parse throw,
                                // and the catch reports failure.
                                this.OrderInfo.TotalAsDouble = double.Parse(strValue, CultureInfo.InvariantCulture);
                                // The display total uses the current culture plus the provider's
                                // currency symbol. A sum of "12.50" with the symbol € gives "12.5
                                // €" on an English system and "12,5 €" on a Finnish one.
                                this.OrderInfo.TotalAsString = this.OrderInfo.TotalAsDouble.ToString() + " " + SelectedProvider.Currency;

                                XmlNode node1 = Helper.GetChildNode(childNode, "message", false);
                                if (node1 != null)
                                {
                                    this.OrderInfo.ProviderMessage = node1.InnerText;
                                    response.MessageToUser = node1.InnerText;
                                }
                            }
                        }

                        // Success needs both a session id and a receipt. The total string always
                        // ends with the appended currency, so any parsed receipt meets the second
                        // test.
                        if (provider.SessionId != "" && this.OrderInfo.TotalAsString != "") return response;
                    }
                }

                // Reached when <response> lacks a session id or a receipt.
                response.Success = false;
                return response;
            }
            catch (Exception e)
            {
                Helper.WriteEntry("ParseStartSessionResult", e.ToString());
                response.Success = false;
                return response;
            }
        }

        private ServerResponse HttpStartSession(ServiceProvider provider)
        {
            // Opens the print session. The body from GetStartSessionData describes the whole
            // order, and the headers identify the provider, the service description version and
            // the registered user.
            ServerResponse result = new ServerResponse();
            string strResult = "";

            byte[] reqBody = GetStartSessionData();

            //Create the web object
            HttpWebRequest httpreq = (HttpWebRequest)WebRequest.Create(provider.ServerAddress);
            //Add other connection information as necessary
            httpreq.Method = "POST";
            httpreq.Headers.Add("Request-Type: startsession");
            httpreq.Headers.Add("Service-Id: " + provider.ServiceId);
            // provider.Version is the configure_file version that ReadServiceXmlFromString read.
            httpreq.Headers.Add("Service-Version: " + provider.Version);
            httpreq.Headers.Add("User-Id: " + provider.CustomerId);
            httpreq.Headers.Add("Phone-Type: PC");
            httpreq.ContentLength = reqBody.Length;
            httpreq.ContentType = "application/isf";
            httpreq.UserAgent = "ISFPrintProtocol0.91";
            httpreq.AllowAutoRedirect = true;

            try
            {
                Stream reqStream = httpreq.GetRequestStream();
                reqStream.Write(reqBody, 0, reqBody.Length);
                reqStream.Flush();
                reqStream.Close();

                HttpWebResponse httpres = (HttpWebResponse)httpreq.GetResponse();

                using (StreamReader sr = new StreamReader(httpres.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    result = ParseStartSessionResult(provider, strResult);
                    return result;
                }
            }
            catch (WebException we)
            {
                Helper.WriteEntry("HttpStartSession", we.ToString());
                HttpWebResponse expResponse = (HttpWebResponse)we.Response;
                if (expResponse == null)
                {
                    result.Success = false;
                    result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                    return result;
                }
                // Error replies are parsed the same way, so a server message reaches the user and
                // SessionId is reset there too.
                using (StreamReader sr = new StreamReader(expResponse.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    //Parse...documenti
                    result = ParseStartSessionResult(provider, strResult);
                    return result;
                }
            }
            catch (Exception e)
            {
                // Other failures give the localized connection message.
                Helper.WriteEntry("HttpStartSession", e.ToString());
                result.MessageToUser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                result.Success = false;
                return result;
            }
        }

        private ServerResponse HttpUpdateServiceDescription(ServiceProvider provider, Country country)
        {
            // Downloads the current service description. The request names the locale when the
            // country has one, and the reply's response span is cut out of the raw text and parsed
            // by ReadServiceXmlFromString. On success, the provider is written to the registry.
            ServerResponse result = new ServerResponse();
            string strResult = "";
            string strXml;

            // An empty LocaleCode sends a <request> without a locale_id.
            if (country.LocaleCode != "")
            {
                strXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
                    <request> 
                      <locale_id>" + country.LocaleCode + @"</locale_id> 
                    </request>";
            }
            else
            {
                strXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
                    <request> 
                    </request>";
            }



            byte[] reqBody = Helper.StringToUTF8ByteArray(strXml);

            HttpWebRequest httpreq = (HttpWebRequest)WebRequest.Create(provider.ServerAddress);
            httpreq.Method = "POST";
            httpreq.Headers.Add("Request-Type: update");
            httpreq.Headers.Add("Client-Version: 1.4.0");
            httpreq.Headers.Add("Service-Id: " + provider.ServiceId);
            httpreq.Headers.Add("Phone-Type: PC");
            // Service-Version is sent as 0.0 here whatever version the provider has stored.
            httpreq.Headers.Add("Service-Version: 0.0");
            // User-Id is added only once a customer id is known.
            if (provider.CustomerId != "") httpreq.Headers.Add("User-Id: " + provider.CustomerId);
            httpreq.ContentLength = reqBody.Length;
            httpreq.ContentType = "application/isf";
            httpreq.UserAgent = "ISFPrintProtocol0.91";
            httpreq.AllowAutoRedirect = true;

            try
            {
                Stream reqStream = httpreq.GetRequestStream();
                reqStream.Write(reqBody, 0, reqBody.Length);
                reqStream.Flush();
                reqStream.Close();

                HttpWebResponse httpres = (HttpWebResponse)httpreq.GetResponse();
                using (StreamReader sr = new StreamReader(httpres.GetResponseStream()))
                {
                    strResult = sr.ReadToEnd();
                    sr.Close();

                    //It would be nice to get Parse from HTTP request. Well it does not work.
                    //Manually find ...!!!
                    int location = strResult.IndexOf("<response");
                    // Text before "<response", such as an XML declaration, is discarded, and a
                    // reply without that tag fails without a message.
                    if (location == -1)
                    {
                        result.Success = false;
                        return result;
                    }

                    string strRes = strResult.Substring(location);
                    // Adding 11, the length of "</response>", keeps the closing tag. Example:
                    // x<response status='600'>…</response>y becomes <response
                    // status='600'>…</response>.
                    strRes = strRes.Substring(0, strRes.IndexOf("</response>") + 11);
                    result = ReadServiceXmlFromString(strRes);
                    // Only a successful parse writes the provider to the registry.
                    if (result.Success) provider.WriteToRegistry();
                }
            }
            catch (Exception e)
            {
                // Any network or parse failure here returns Success false without a user message.
                Helper.WriteEntry("HttpUpdateServiceDescription", e.ToString());
                result.Success = false;
                return result;
            }

            return result;
        }

        #endregion

        public List<string> AvailablePaperTypes(string strSize)
        {
            // Lists the quality names that have a price for the given size, keeping the server's
            // quality order. Example: with qualities Glossy and Matte and only Glossy priced for
            // the size, the list holds just Glossy.
            List<string> list = new List<string>();
            ServerImageOptions p;
            
            p = m_Config.GetServerImageOptions();

            foreach (ImageQuality q in p.ImageQualities)
            {
                if (GetPriceForItem(strSize, q.ClearText) != -1) list.Add(q.ClearText);
            }
            return list;
        }

        public List<string> AvailablePrintSizes()
        {
            // Lists every size name from the server image options, without checking whether any
            // quality is priced for it.
            List<string> list = new List<string>();
            ServerImageOptions p;

            p = m_Config.GetServerImageOptions();

            foreach (ImageSize q in p.ImageSizes)
            {
                list.Add(q.ClearText);
            }

            return list;
        }


        public PaymentInfo GeyPaymentInfo()
        {
            // Returns the PaymentInfo that ParsePaymentInfo filled and that GetStartSessionData
            // serializes.
            return m_Order.Payment;
        }
    }
}
