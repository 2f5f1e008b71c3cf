/*
 * Holds one print service's catalog: the image sizes and paper qualities it offers, each a pair of
 * clear text and service provider id, and a price list keyed by size id and quality id. Entries
 * are only added, through the Add methods. GetPriceForItem turns the clear texts of a size and a
 * quality into their ids and looks up the matching price.
 */
namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class ServerImageOptions
    {
        public ServerImageOptions()
            : base()
        {
            m_ImageQualities = new System.Collections.ArrayList();
            m_ImageSizes = new System.Collections.ArrayList();
            m_ImagePriceList = new System.Collections.ArrayList();
        }

        public System.Collections.ArrayList ImagePriceList
        {
            get { return this.m_ImagePriceList; }
        }

        public System.Collections.ArrayList ImageSizes
        {
            get { return this.m_ImageSizes; }
        }
        public System.Collections.ArrayList ImageQualities
        {
            get { return this.m_ImageQualities; }
        }

        /// <summary>
        /// When several sizes or qualities share a clear text the last one wins, since the loops do
        /// not stop at a match, and an unmatched text leaves its id as "". The first price entry
        /// with both ids equal is returned, or -1 when none matches. For example, with size (s1,
        /// "10x15"), quality (q1, "Glossy") and price (s1, q1, "0.25"), GetPriceForItem("10x15",
        /// "Glossy") returns 0.25.
        /// </summary>
        public double GetPriceForItem(string PrintSize, string PaperType)
        {
            string strSizeId = "";
            string strQualityId = "";
            foreach (ImageSize item in ImageSizes)
            {
                if (item.ClearText == PrintSize) { strSizeId = item.ServiceProviderId; }
            }
            foreach (ImageQuality item in ImageQualities)
            {
                if (item.ClearText == PaperType) { strQualityId = item.ServiceProviderId; }
            }
            foreach (ImagePrice item in ImagePriceList)
            {
                if (item.QualityId == strQualityId && item.SizeId == strSizeId) { return item.Price; }
            }
            return -1;
        }

        #region Add and find functions
        public void AddImageSize(string strId, string strClearText)
        {
            ImageSize newImageSize = new ImageSize();
            newImageSize.ServiceProviderId = strId;
            newImageSize.ClearText = strClearText;
            m_ImageSizes.Add(newImageSize);
        }
        public void AddImageQuality(string strId, string strClearText)
        {
            ImageQuality newImageQuality = new ImageQuality();
            newImageQuality.ServiceProviderId = strId;
            newImageQuality.ClearText = strClearText;
            m_ImageQualities.Add(newImageQuality);
        }
        /// <summary>
        /// The price is parsed with the invariant culture, so "0.25" reads as a quarter whatever
        /// the user's regional settings; text double.Parse cannot read throws before anything is
        /// added.
        /// </summary>
        public void AddImagePrice(string strSizeId, string strQualityId, string strPrice)
        {
            ImagePrice newImagePrice = new ImagePrice();
            newImagePrice.SizeId = strSizeId;
            newImagePrice.QualityId = strQualityId;
            newImagePrice.Price = double.Parse(strPrice, System.Globalization.CultureInfo.InvariantCulture);
            m_ImagePriceList.Add(newImagePrice);
        }

        #endregion

        private void CheckForExistingId()
        {
        }

        private System.Collections.ArrayList m_ImageSizes;
        private System.Collections.ArrayList m_ImageQualities;
        private System.Collections.ArrayList m_ImagePriceList;
    }

    /// <summary>
    /// Pairs a size's clear text with the id the service uses for it; GetPriceForItem matches on
    /// the text, while orders and prices use the id.
    /// </summary>
    public class ImageSize
    {
        public string ClearText
        {
            get
            {
                return strClearText;
            }
            set
            {
                strClearText = value;
            }
        }
        public string ServiceProviderId
        {
            get
            {
                return strServiceProviderId;
            }
            set
            {
                strServiceProviderId = value;
            }
        }
        private string strClearText;
        private string strServiceProviderId;
    }

    /// <summary>
    /// Same pairing as ImageSize, for paper quality: the clear text is matched in GetPriceForItem
    /// and the id is written into orders.
    /// </summary>
    public class ImageQuality
    {
        public string ClearText
        {
            get
            {
                return strClearText;
            }
            set
            {
                strClearText = value;
            }
        }
        public string ServiceProviderId
        {
            get
            {
                return strServiceProviderId;
            }
            set
            {
                strServiceProviderId = value;
            }
        }
        private string strClearText;
        private string strServiceProviderId;
    }

    /// <summary>
    /// One row of the price list; SizeId and QualityId hold the ServiceProviderIds of an ImageSize
    /// and an ImageQuality.
    /// </summary>
    class ImagePrice
    {
        public string SizeId
        {
            get
            {
                return strSizeId;
            }
            set
            {
                strSizeId = value;
            }
        }
        public string QualityId
        {
            get
            {
                return strQualityId;
            }
            set
            {
                strQualityId = value;
            }
        }
        public double Price
        {
            get
            {
                return fPrice;
            }
            set
            {
                fPrice = value;
            }
        }
        private string strSizeId;
        private string strQualityId;
        private double fPrice;
    }
}
