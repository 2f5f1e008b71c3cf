/*
 * Pay-on-pickup method: there is nothing to fill in, so it always counts as complete, and it
 * writes an empty pay_when_pickup element to the request.
 */
using System.Xml;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class Pickup : PaymentMethod
    {

        public Pickup()
        {
            Tender = ENPTenderType.Pickup;
        }

        public override bool AllMandatoryFilled()
        {
            return true;
        }

        public override XmlNode ToXmlNode(XmlDocument xmlRequest)
        {
            XmlNode pickup = xmlRequest.CreateElement("pay_when_pickup");

            return pickup;
        }

    }
}
