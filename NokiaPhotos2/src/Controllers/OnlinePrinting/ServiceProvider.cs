namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    using System;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using NPResources;
    using System.Xml;
    using System.Printing;
    using Nokia.NokiaPhotos.Controls;
    using System.Windows;

    /// <summary>
    /// Class providing common services for all providers
    /// </summary>
    public class ServiceProvider
    {
        // Strings for registry storing and reading
        public const string NP_REGVAL_IP_ADDR = "ServerAddress";
        public const string NP_REGVAL_CUSTOMER_ID = "CustomerId";
        public const string NP_REGVAL_VERSION = "ServiceVersion";
        public const string NP_REGVAL_SERVICE_ID = "ServiceId";

        // variables
        private string strCustomerId; 
        private int nMaxCopies; 
        private string strServerAddress; 
        private string strVersion; 
        private ServerImageOptions imageOptions; 
        private string strSessionId = ""; 
        private string strServiceId; 
        private int nTacShowTime;
        private string strTacMessage; 
        private string strTacTitle; 
        private string strCurrency; 
        private string strInternalId; 
        private string strProviderName; 
        private string strPasswordChange;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceProvider()
        {
            // Clear makes every string field empty rather than null. Clear does not reset
            // nMaxCopies, so MaxCopies keeps its value across later Clear and ReadFromString
            // calls.
            Clear();
        }

        /// <summary>
        /// Clears all the data
        /// </summary>
        public void Clear()
        {
            imageOptions = new ServerImageOptions();
            strCustomerId = "";
            strServerAddress = "";
            strVersion = "";
            strServiceId = "";
            strTacMessage = "";
            strTacTitle = "";
            strCurrency = "";
            nTacShowTime = 0;
            strInternalId = "";
            strProviderName = "";
            strSessionId = "";
            strPasswordChange = "";
        }


        /// <summary>
        /// Gets or sets the provider name
        /// </summary>
        public string ProviderName
        {
            get { return strProviderName; }
            set { strProviderName = value; }
        }

        /// <summary>
        /// Gets or sets the Tac message
        /// </summary>
        public string TacMessage
        {
            get { return strTacMessage; }
            set { strTacMessage = value; }
        }

        /// <summary>
        /// Gets or sets the Tac Show Time
        /// </summary>
        public int TacShowTime
        {
            get { return nTacShowTime; }
            set { nTacShowTime = value; }
        }

        /// <summary>
        /// Gets or sets the Tac title
        /// </summary>
        public string TacTitle
        {
            get { return strTacTitle; }
            set { strTacTitle = value; }
        }

        /// <summary>
        /// Gets or sets the currency
        /// </summary>
        public string Currency
        {
            get { return strCurrency; }
            set { strCurrency = value; }
        }

        /// <summary>
        /// Gets or sets the internal id
        /// </summary>
        public string InternalId
        {
            get { return strInternalId; }
            set { strInternalId = value; }
        }


        /// <summary>
        /// Gets or sets the image options
        /// </summary>
        public ServerImageOptions ImageOptions
        {
            get { return imageOptions; }
            set { imageOptions = value; }
        }


        /// <summary>
        /// Gets or sets the service id
        /// </summary>
        public string ServiceId
        {
            get { return strServiceId; }
            set { strServiceId = value; }
        }

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        public string Version
        {
            get { return strVersion; }
            set { strVersion = value; }
        }

        /// <summary>
        /// gets or sets the session id
        /// </summary>
        public string SessionId
        {
            get { return strSessionId; }
            set { strSessionId = value; }
        }

        /// <summary>
        /// Gets or sets the maximum copies
        /// </summary>
        public int MaxCopies
        {
            get { return nMaxCopies; }
            set { nMaxCopies = value; }
        }

        /// <summary>
        /// Gets or sets the customer id
        /// </summary>
        public string CustomerId
        {
            get { return strCustomerId; }
            set { strCustomerId = value; }
        }

        /// <summary>
        /// Gets or sets the server address
        /// </summary>
        public string ServerAddress
        {
            get { return strServerAddress; }
            set { strServerAddress = value; }
        }

        /// <summary>
        /// Gets or sets the use password setting
        /// </summary>
        public string PasswordChange
        {
            get { return strPasswordChange; }
            set { strPasswordChange = value; }
        }
        /// <summary>
        /// This function returns the price for an item
        /// </summary>
        /// <param name="PrintSize"></param>
        /// <param name="PaperType"></param>
        /// <returns></returns>
        public double GetPriceForItem(string PrintSize, string PaperType)
        {
            // The lookup and any failure for an unknown size or paper type are left to
            // ImageOptions.
            return this.ImageOptions.GetPriceForItem(PrintSize, PaperType);
        }


        /// <summary>
        /// Translates a user visible text for an image size to the corresponding image size
        /// </summary>
        /// <param name="printsize">String to translate</param>
        /// <returns>The matching image size</returns>
        public ImageSize TextToImageSize(string printsize)
        {      
            // The text must match ClearText exactly, case included. The first matching size is
            // returned.
            foreach(ImageSize size in imageOptions.ImageSizes)
            {
                if(size.ClearText == printsize)
                {
                    return size;
                }
            }
            // An empty ImageSizes list, or text that matches no entry, always ends in this
            // exception rather than a default size.
            throw new Exception("Unknown image size '" + printsize + "'");
        }


        /// <summary>
        /// Translates a user visible text for an image quality to the corresponding image quality
        /// </summary>
        /// <returns>The matching image quality</returns>
        public ImageQuality TextToImageQuality(string papertype)
        {     
            // The match is exact and case-sensitive, like TextToImageSize. The first matching
            // quality wins.
            foreach(ImageQuality quality in imageOptions.ImageQualities)
            {
                if(quality.ClearText == papertype)
                {
                    return quality;
                }
            }
            // An unmatched paper type always throws here. Callers converting user input must
            // handle this.
            throw new Exception("Unknown paper type '" + papertype + "'");
        }


        /// <summary>
        /// Reads all the data from a string
        /// </summary>
        /// <returns>true if all went OK</returns>
        public bool ReadFromString(string strServiceXml)
        {
            try
           {
                // Fields are reset before parsing. If a later step throws, values assigned before
                // it stay set and the rest stay empty, even though the method returns false.
                Clear();
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the XML are not fetched
                // while it is parsed.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strServiceXml);
                XmlNode xmlRoot = Helper.GetChildNode(xmlDoc, "configure_file", true);
                ServiceId = Helper.GetAttributeAsString(xmlRoot, "service_id", "");
                Version = Helper.GetAttributeAsString(xmlRoot, "version", "");
               
                XmlNode xmlDefaultLocale = Helper.GetChildNode(xmlRoot, "default_locale", true);
                // get the provider
                XmlNode xmlProvider = Helper.GetChildNode(xmlDefaultLocale, "provider", true);
                XmlNode xmlServerAddress = Helper.GetChildNode(xmlProvider, "server_address", true);
                // InnerText is stored as it is, so any whitespace around the address in the XML is
                // kept.
                ServerAddress = xmlServerAddress.InnerText;
                return true;
            }
            catch(Exception err)
            {
                // Any parse error or missing required node ends up here. It is logged and reported
                // only through the false return.
                Helper.WriteEntry("ReadFromString", err.ToString());                
                return false;
            }
        }


        /// <summary>
        /// Reads all the data from a provider registry path
        /// </summary>
        /// <returns>true if all went OK</returns>
        public bool ReadFromRegistry(string strServiceId)
        {
            try
            {
                // Only the customer id is read here. ServiceId, Version and ServerAddress are left
                // unchanged. The key is opened for writing, so a key the user cannot write to also
                // returns false.
                RegistryKey regSub = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId,true);
                if(regSub == null)
                {
                    // nothing in registry
                    return false;
                }
                // A value stored with a non-string kind fails this cast and is caught below,
                // returning false.
                CustomerId = (string)regSub.GetValue(NP_REGVAL_CUSTOMER_ID);
                // GetValue returns null when the value is absent. That case is stored as an empty
                // customer id rather than failing.
                if(CustomerId == null)
                {
                    CustomerId = "";
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Writes all the data to registry
        /// </summary>
        public void WriteToRegistry()
        {
            // If we have no service id, version or address then assume we loaded no
            // valid information.
            if(ServiceId == "" || Version == "" || ServerAddress == "")
            {
                // Nothing is written in this case, and the caller gets no error. CustomerId may
                // still be empty and is written as it is.
                return;
            }

            try
            {
                // Each level of the path is opened, or created if missing, before the per-service
                // key below it.
                RegistryKey regSub = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos", true);
                if(regSub == null)
                {
                    regSub = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos");
                }

                // make a registry key per service provider
                regSub = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting", true);
                if(regSub == null)
                {
                    regSub = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting");
                }
                // The key name comes from the service id read from the XML. That id is checked
                // non-empty above, so this is always a subkey per service.
                regSub = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId, true);
                if(regSub == null)
                {
                    regSub = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting\\" + strServiceId);
                }
                regSub.SetValue(NP_REGVAL_IP_ADDR, ServerAddress, RegistryValueKind.String);
                regSub.SetValue(NP_REGVAL_CUSTOMER_ID, CustomerId, RegistryValueKind.String);
                regSub.SetValue(NP_REGVAL_VERSION, Version, RegistryValueKind.String);
                regSub.SetValue(NP_REGVAL_SERVICE_ID, ServiceId, RegistryValueKind.String);
            }
            catch(Exception err)
            {
                // Unlike the read methods, registry errors reach the caller as exceptions.
                throw err;
            }
        }
    }
}
