/*
 * Collects the images of one print order and writes a summary log. AddItemToOrder groups options
 * under one OrderItem per use URL and creates the list on first use. It also gives each option a
 * file name img1.jpg, img2.jpg and so on. ImagesToSend counts options across items. NewOrder drops
 * the items, while customer, delivery and payment data stay as they are. SaveOrderToLog writes the
 * order totals plus one item element per option, priced from the server's price table.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class OrderController
    {
        private CustomerInfo _customerinfo;
        private DeliveryInfo _deliveryinfo;
        private ArrayList orderItems;
        private PaymentInfo payment;
        private double shippingcosts;
        /// <summary>
        /// Next number for GetUniqueFileName; it starts at 1 and NewOrder does not reset it, so
        /// names keep increasing for the life of the controller.
        /// </summary>
        private int counter;

        public OrderController()
        {
            payment = new PaymentInfo();
            _customerinfo = new CustomerInfo();
            _deliveryinfo = new DeliveryInfo();

            // Starts at -1 until a caller sets ShippingCosts.
            shippingcosts = -1;
            counter = 1;
        }

        public int ImagesToSend()
        {
            int count = 0;
            // OrderItems is null before the first AddItemToOrder and after NewOrder; the null
            // check makes the count 0 then. Example: two items with 2 and 1 options give 3.
            for (int i = 0; OrderItems != null && i < OrderItems.Count; i++)
            {
                OrderItem item = (OrderItem)OrderItems[i];
                count += item.ImageOptions.Count;
            }
            return count;
        }

        public string GetUniqueFileName(string strOrigUrl)
        {
            FileInfo fileData = new FileInfo(strOrigUrl);

            // The counter advances only when the file exists; a missing file gets an empty name
            // and uses up no number.
            if (fileData.Exists)
            {
                string strFileName = "img" + counter.ToString() + ".jpg";
                counter++;

                return strFileName;
            }

            return "";
        }

        public ArrayList OrderItems
        {
            get
            {
                return orderItems;
            }
        }       

        public double ShippingCosts
        {
            get
            {
                return shippingcosts;
            }
            set
            {
                shippingcosts = value;
            }
        }

        public PaymentInfo Payment
        {
            get
            {
                return payment;
            }
            set
            {
                payment = value;
            }
        }

        public CustomerInfo CustomerInfo
        {
            get
            {
                return _customerinfo;
            }
            set
            {
                _customerinfo = value;
            }
        }

        public DeliveryInfo DeliveryInfo
        {
            get
            {
                return _deliveryinfo;
            }
            set
            {
                _deliveryinfo = value;
            }
        }

        public void SaveOrderToLog(string strFileName, OrderInfo info, ServerImageOptions server, string strCurrency)
        {
            XmlDocument xml = new XmlDocument();
            xml.CreateXmlDeclaration("1.0", "utf-8", "no");

            XmlElement nodeOPOrder = xml.CreateElement("op_order");
            xml.AppendChild(nodeOPOrder);

            XmlElement node = xml.CreateElement("order_info");
            nodeOPOrder.AppendChild(node);

            XmlElement x = xml.CreateElement("version");
            x.InnerText = "0.01";
            node.AppendChild(x);

            x = xml.CreateElement("order_id");
            x.InnerText = info.OrderId;
            node.AppendChild(x);

            x = xml.CreateElement("total");
            x.InnerText = info.TotalAsString;
            node.AppendChild(x);

            x = xml.CreateElement("subtotal");
            x.InnerText = info.SubTotalAsString;
            node.AppendChild(x);

            x = xml.CreateElement("date");
            x.InnerText = info.OrderDateAndTime;
            node.AppendChild(x);

            

            //Save items
            XmlElement nodeOrderItems = xml.CreateElement("order_items");
            nodeOPOrder.AppendChild(nodeOrderItems);

            // OrderItems must be non-null here, so at least one item must have been added since
            // the last NewOrder.
            for (int i = 0; i < OrderItems.Count; i++)
            {
                OrderItem item = (OrderItem)OrderItems[i];

                for (int j = 0; j < item.ImageOptions.Count; j++)
                {
                    SelectedImageOptions optimg = (SelectedImageOptions)item.ImageOptions[j];

                    x = xml.CreateElement("item");    
                    x.SetAttribute("url", item.OriginalUrl);
                    x.SetAttribute("quality", optimg.ImageQuality.ClearText);
                    x.SetAttribute("size", optimg.ImageSize.ClearText);
                    x.SetAttribute("copies", optimg.Copies.ToString());

                    // Price is copies times the unit price for the size and quality text. For
                    // example, 3 copies at 0.5 give 1.5, written as "1.5" followed by strCurrency;
                    // ToString uses the current culture's number format.
                    double price = (optimg.Copies * server.GetPriceForItem(optimg.ImageSize.ClearText, optimg.ImageQuality.ClearText));
                    x.SetAttribute("price", price.ToString() + strCurrency);

                    nodeOrderItems.AppendChild(x);
                }
            }

            StringBuilder sb = new StringBuilder();
            TextWriter xmlText = new StringWriter(sb);
            xml.Save(xmlText);

            string savedXml = sb.ToString();
            // A StringWriter reports its encoding as UTF-16, so any declaration it writes names
            // utf-16; this relabels it utf-8 to match File.CreateText, which writes UTF-8.
            savedXml = savedXml.Replace("encoding=\"utf-16", "encoding=\"utf-8");

            StreamWriter writer = System.IO.File.CreateText(strFileName);
            writer.Write(savedXml);
            writer.Close();
        }

        public void AddItemToOrder(string 
            strUseUrl, string strOrigUrl, 
            ImageSize size, ImageQuality quality, int copies)
        {
            // Calls with the same strUseUrl add options to one existing item, and OriginalUrl is
            // overwritten by the latest call.
            OrderItem item = GetItem(strUseUrl);
            item.OriginalUrl = strOrigUrl;
            item.SetNewItemOption(size, quality, copies, GetUniqueFileName(strOrigUrl));
        }

        private OrderItem GetItem(String strItemUrl)
        {
            // Created here on demand, since the constructor and NewOrder leave the list null.
            if (orderItems == null)
            {
                orderItems = new ArrayList();
            }

            foreach (OrderItem item in orderItems)
            {
                if (item.ItemUrl == strItemUrl)
                {
                    return item;
                }
            }

            OrderItem newitem = new OrderItem();
            newitem.ItemUrl = strItemUrl;
            orderItems.Add(newitem);

            return newitem;
        }


        public void NewOrder()
        {
            orderItems = null;
        }
    }
}
