/*
 * Invoice payment method: it has no fields to fill, so it always counts as complete, and it writes
 * an empty invoice element to the request.
 */
using System.Xml;


namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class Invoice : PaymentMethod
    {

        public Invoice()
        {
            Tender = ENPTenderType.Invoice;
        }

        public override bool AllMandatoryFilled()
        {
            return true;
        }

        public override XmlNode ToXmlNode(XmlDocument xmlRequest)
        {
            XmlNode invoice = xmlRequest.CreateElement("invoice");

            return invoice;
        }
    }
}
