namespace Nokia.MPlatform.MOviShareTransfer
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using Nokia.MPlatform.MTransfer;
    using Nokia.PCFramework.OviShareNet;

    /// <summary>
    /// This is the class which implements MPlatformTransfer enumeration interface.
    /// It is used by MPlatform. MPlatform initializes this objects and
    /// calls GetTransfers() method to get the actual transfers. These transfers
    /// are presented in the MTransferProxy objects.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof (IMEventListener))]
    [Guid("DCD18746-4CFF-42ba-A1B1-E4D9E633194C")]
    [ComVisible(true)]
    public class MOviShareTransferEnum : IMTransferEnum
    {
        // Ovi Share credentials

        /// <summary>
        /// Ovi Share developer credential (API KEY).
        /// 
        /// Please note, you should only use the prepared developer keys on qa servers.
        /// 
        /// For production servers you need to register yourself as an Ovi Share developer
        /// and wite your actual Ovi Share developer credentials here.
        /// </summary>
        public const string OVI_SHARE_API_KEY = "YOUR_OVI_SHARE_API_KEY";

        /// <summary>
        /// Ovi Share developer credential (Secret)
        /// 
        /// Please note, you should only use the prepared developer keys on qa servers.
        /// 
        /// For production servers you need to register yourself as an Ovi Share developer
        /// and wite your actual Ovi Share developer credentials here.
        /// </summary>
        public const string OVI_SHARE_SECRET_KEY = "YOUR_OVI_SHARE_SECRET_KEY";

        /// <summary>
        /// Ovi Share backend location (URI).
        /// 
        /// For development purposes use ”http://share.qa.ovi.com/api/rest/1.0/”.
        /// Please note, you should only use the prepared developer keys on qa servers.
        /// 
        /// For production servers when you register yourself as an Ovi Share developer
        /// replace this URI by ”http://share.ovi.com/api/rest/1.0/”.
        /// </summary>
        public const string OVI_SHARE_URI = "http://share.qa.ovi.com/api/rest/1.0/";

        // Registry value (under HKCU\Software\Nokia\NokiaPhotos) overriding the address above, as the photo program reads it
        private const string OVI_SHARE_URI_OVERRIDE = "OviShareUrlOverride";

        // Timeout for Ovi Share server responses
        public const int SERVER_RESPONSE_TIMEOUT = 100000000;

        // Namespace of the transfer configuration properties
        private const string CONFIG_NAMESPACE = "http://www.nokia.com/Me2e/ns/transfer#config";

        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            Registry.SetValue(
                "HKEY_LOCAL_MACHINE\\Software\\Nokia\\MPlatform\\Transfers\\{DCD18746-4CFF-42ba-A1B1-E4D9E633194C}",
                "Name",
                "Nokia Ovi Share Transfer");
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
        }

        /// <summary>
        /// The service address: OVI_SHARE_URI unless the registry value OVI_SHARE_URI_OVERRIDE names another one
        /// </summary>
        private static string ServiceUrl
        {
            get
            {
                string szOverride = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Nokia\\NokiaPhotos", OVI_SHARE_URI_OVERRIDE, null) as string;
                return String.IsNullOrEmpty(szOverride) ? OVI_SHARE_URI : szOverride;
            }
        }

        /// <summary>
        /// This method is called by MPlatform to get the transfers that
        /// are created by this enumeration.
        /// </summary>
        /// <param name="piConf">
        /// piConf contains configuration information. This
        /// object is defined in the Configuration.xml file and
        /// given by the framework
        /// </param>
        /// <returns>
        /// This enumeration returns a storage type of transfer and
        /// a publish type of transfer for each contributable channel.
        /// </returns>
        public MEnum GetTransfers(MItem piConf)
        {
            try
            {
                MEnum enumTransfers = new MEnumClass();
                if (piConf == null)
                {
                    return enumTransfers;
                }

                // Without credentials no transfers are offered
                if (!piConf.Properties.KeyExists("username", CONFIG_NAMESPACE) ||
                    !piConf.Properties.KeyExists("password", CONFIG_NAMESPACE))
                {
                    return enumTransfers;
                }

                // Only Ovi Share addresses are handled, Atom feeds are not
                string url = piConf.Properties["url", CONFIG_NAMESPACE] as string;
                if (url != null)
                {
                    string lowerUrl = url.ToLower();
                    bool isOviShare = lowerUrl.Contains("ovi.") || lowerUrl.Contains("twango.");
                    bool isAtom = lowerUrl.Contains("/atom");
                    if (!isOviShare || isAtom)
                    {
                        return enumTransfers;
                    }
                }

                OviShareNet oviShare = new OviShareNet();
                oviShare.Initialize(
                    OVI_SHARE_API_KEY,
                    OVI_SHARE_SECRET_KEY,
                    ServiceUrl,
                    SERVER_RESPONSE_TIMEOUT);

                string userName = (string) piConf.Properties["username", CONFIG_NAMESPACE];
                string password = (string) piConf.Properties["password", CONFIG_NAMESPACE];
                bool loggedIn = oviShare.LogIn(userName, password);
                if (!loggedIn)
                {
                    throw new Exception("OviShare login failed");
                }

                string transferType = piConf.Properties["TransferType", CONFIG_NAMESPACE] as string;

                if (transferType == null || transferType == "storage")
                {
                    MOviShareTransfer oviShareTransferStorage = new MOviShareTransfer();

                    oviShareTransferStorage.Init(
                        piConf,
                        oviShare,
                        null);
                    oviShareTransferStorage.Configuration.Properties["TransferType",
                                                                     CONFIG_NAMESPACE] =
                        "storage";

                    MTransferProxy proxyStorage = new MTransferProxyClass();
                    proxyStorage.InternalObject = oviShareTransferStorage;
                    enumTransfers.Add(proxyStorage, Type.Missing);
                }

                if (transferType == null || transferType == "publish")
                {
                    Channels channels = oviShare.GetContributableChannels();
                    foreach (Channel channel in channels.channels)
                    {
                        MOviShareTransfer oviShareTransferPublish = new MOviShareTransfer();
                        oviShareTransferPublish.Init(
                            piConf,
                            oviShare,
                            channel);
                        oviShareTransferPublish.Configuration.Properties["TransferType",
                                                                         CONFIG_NAMESPACE]
                            =
                            "publish";

                        MTransferProxy proxyPublish = new MTransferProxyClass();
                        proxyPublish.InternalObject = oviShareTransferPublish;
                        enumTransfers.Add(proxyPublish, Type.Missing);
                    }
                }

                return enumTransfers;
            }
            catch (OviShareNetAPIException error)
            {
                throw new Exception(error.Message);
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// This method is called by MPlatform to get the capability
        /// information from the enumeration. 
        /// </summary>
        /// <param name="nCapability">
        /// nCapability contains capability type information
        /// </param>
        /// <returns>
        /// true, if this plugin supports the asked capability,
        /// otherwise false.
        /// </returns>
        public bool QueryCapability(int nCapability)
        {
            switch ((EMTransferEnumCapability) nCapability)
            {
                case EMTransferEnumCapability.EMTransferEnumCapability_UnsubscribedGrouping:
                    break;
                case EMTransferEnumCapability.EMTransferEnumCapability_SortBySubscriptionStatus:
                    break;
            }
            return false;
        }
    }
}
