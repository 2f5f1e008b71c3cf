/*
 * Builds the image part of an order request. An OrderItem keeps a list of chosen size, quality and
 * copy-count combinations, and GetOrderData writes one image element per combination under
 * request/order/data/images. SetNewItemOption creates that list, so it must run before
 * GetOrderData; otherwise ImageOptions is null and the foreach throws. SelectedImageOptions writes
 * its own copies, size and quality attributes onto each image element, using the
 * ServiceProviderIds of the size and quality.
 */
using System.Xml;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    /// <summary>
    /// Saves the settings for a single item
    /// </summary>
    class OrderItem
    {
        //###########################################
        //
        //
        //public functions
        //
        //
        //###########################################

        public void GetOrderData(XmlDocument xmlRequest)
        {
            XmlNode xnRequest = null, xnOrder = null, xnData = null, xnImages = null;
            // Each level of the path is looked up or created through Helper.GetOrCreateChildNode,
            // starting with the document node itself as parent.
            xnRequest = Helper.GetOrCreateChildNode(xmlRequest, xmlRequest, "request");
            xnOrder = Helper.GetOrCreateChildNode(xmlRequest, xnRequest, "order");
            xnData = Helper.GetOrCreateChildNode(xmlRequest, xnOrder, "data");
            xnImages = Helper.GetOrCreateChildNode(xmlRequest, xnData, "images");
            foreach (SelectedImageOptions option in ImageOptions)
            {
                // Each option yields a new image element, appended after any already under images.
                XmlElement xmlImage = xmlRequest.CreateElement("image");
                xmlImage.SetAttribute("file", option.FakeFileName);
                option.GetOrderData(xmlImage);
                xnImages.AppendChild(xmlImage);
            }
        }

        /// <summary>
        /// Options are keyed by the pair of size and quality ServiceProviderIds. For a pair already
        /// in the list only Copies changes, and only when copies is above 0; the stored
        /// FakeFileName is kept. Otherwise a new option is added with the given values, whatever
        /// copies is. For example, with (s1, q1, 2 copies) stored, a call with (s1, q1, 0) leaves 2
        /// copies and one with (s1, q1, 5) sets 5.
        /// </summary>
        public void SetNewItemOption(ImageSize size, ImageQuality quality, int copies, string strFakeFileName)
        {
            if (_imageoptions == null) { _imageoptions = new System.Collections.ArrayList(); }
            foreach (SelectedImageOptions item in ImageOptions)
            {
                if (item.ImageSize.ServiceProviderId == size.ServiceProviderId && item.ImageQuality.ServiceProviderId == quality.ServiceProviderId)
                {
                    if (copies > 0)
                    {
                        item.Copies = copies;
                    }
                    return;
                }
            }
            SelectedImageOptions option = new SelectedImageOptions();
            option.Copies = copies;
            option.ImageQuality = quality;
            option.ImageSize = size;
            option.FakeFileName = strFakeFileName;
            ImageOptions.Add(option);
        }
        //############################################
        //
        //
        //public properties
        //
        //
        //############################################
        public string ItemUrl
        {
            get
            {
                return _itemurl;
            }
            set
            {
                _itemurl = value;
            }
        }
        public string OriginalUrl
        {
            get
            {
                return _originalurl;
            }
            set
            {
                _originalurl = value;
            }
        }
        public string ItemGuid
        {
            get
            {
                return _itemguid;
            }
            set
            {
                _itemguid = value;
            }
        }
        public System.Collections.ArrayList ImageOptions
        {
            get
            {
                // Null until the first SetNewItemOption call creates the list.
                return _imageoptions;
            }
        }
        //###########################################
        //
        //
        //private member
        //
        //
        //###########################################
        private string _itemguid;
        private string _itemurl;
        private string _originalurl;
        private System.Collections.ArrayList _imageoptions;
    }

    class SelectedImageOptions
    {
        public void GetOrderData(XmlElement file)
        {
            // Copies is written through int.ToString; size and quality carry the
            // ServiceProviderIds, not the ClearText.
            file.SetAttribute("copies", this.Copies.ToString());
            file.SetAttribute("size", this.ImageSize.ServiceProviderId);
            file.SetAttribute("quality", this.ImageQuality.ServiceProviderId);
        }

        public string FakeFileName
        {
            get
            {
                return this.strFakeFileName;
            }
            set
            {
                this.strFakeFileName = value;
            }
        }
        public ImageSize ImageSize
        {
            get
            {
                return this.imageSize;
            }
            set
            {
                this.imageSize = value;
            }
        }
        public ImageQuality ImageQuality
        {
            get
            {
                return this.imageQuality;
            }
            set
            {
                this.imageQuality = value;
            }
        }
        public int Copies
        {
            get
            {
                return this.nCopies;
            }
            set
            {
                this.nCopies = value;
            }
        }
        private ImageSize imageSize;
        private ImageQuality imageQuality;
        private int nCopies;
        private string strFakeFileName;
    }
}
