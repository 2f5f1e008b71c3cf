/*
 * Keeps a list of online service providers for the country the user selects, and raises
 * PropertyChanged so bound views can follow the list and the selection. Setting
 * UserSelectedCountry maps the English country name to its MCC code through the country table and
 * calls UpdateServices. That call either reads the cached providers from the current user's
 * registry or, when the cache has expired or an update is forced, posts an XML request to CdbUrl,
 * parses the response and caches the result. After every online-share update an "Other" entry is
 * appended, and the first entry in the list becomes the user's selection. Registry keys and local
 * XML files under an SD folder hold the cache, keyed by country code, together with a persistent
 * random client id and the next update time.
 */
using Microsoft.Win32;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Nokia.NokiaPhotos.Controllers.ServiceDiscovery
{
    /// <summary>
    /// Serviced Discovery Controller class. It performs Service Discovery depending on the DiscoveryType passed to its
    /// constructor
    /// </summary>
    public partial class ServiceDiscoveryController : INotifyPropertyChanged
    {
        /// <summary>
        /// Client id sent in every request; GetId fills it from the registry's ServiceId value, or
        /// from a new random id that is then stored there.
        /// </summary>
        string _CdbId;

        private List<OnlineServiceProvider> _onlineserviceproviders;
        /// <summary>
        /// Set by AddServiceProvider to the first provider added, or to the IDS_SHARE_ON_OVI
        /// provider when one is added.
        /// </summary>
        private string _selectedproviderid;
        private DiscoveryType _discoverytype;
        private string _userselectedcountry;
        private string _userselectedserviceproviderid;
        /// <summary>
        /// Kept in step with _userselectedserviceproviderid and _providerurl by the
        /// UserSelectedServiceProviderId setter.
        /// </summary>
        private OnlineServiceProvider _userselectedserviceprovider;
        private string _providerurl;
        /// <summary>
        /// Read from the machine registry in InitCountrySelection, with "en-GB" as the fallback on
        /// every failure path.
        /// </summary>
        private string _locLang;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            // Having no subscribers is allowed, so the event is raised only when a handler is
            // attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Constructor of the Service Discovery Controller
        /// </summary>
        /// <param name="type">Service Discovery type</param>
        public ServiceDiscoveryController(DiscoveryType type)
        {
            _discoverytype = type;
            _onlineserviceproviders = new List<OnlineServiceProvider>();
            _selectedproviderid = "";
            _userselectedcountry = "";
            _userselectedserviceproviderid = "";
            _userselectedserviceprovider = null;
            _providerurl = "";
            _locLang = "";
            // The country table must be loaded before InitCountrySelection, because country
            // lookups read it and a match there sets UserSelectedCountry. That setter can run a
            // full provider update, possibly over the network, during construction.
            _countrytable = new XmlDocument();
            _countrytable.LoadXml(_strCountryCodes);
            InitCountrySelection();
        }

        /// <summary>
        /// List of online service providers
        /// </summary>
        public List<OnlineServiceProvider> OnlineServiceProviders
        {
            get
            {
                return _onlineserviceproviders;
            }
        }

        /// <summary>
        /// List of country names in English
        /// </summary>
        public List<string> Countries
        {
            get
            {
                // Builds a new sorted list on every read from the country_list children of the
                // country table, so edits to the returned list have no effect on the table.
                List<string> countries = new List<string>();
                XmlNode list = GetNode(_countrytable, "country_list");
                foreach (XmlNode node in list.ChildNodes)
                {
                    string mcc = node.Attributes.GetNamedItem("mcc_code").InnerText;
                    string country = node.Attributes.GetNamedItem("eng_name").InnerText;

                    // Entries with an empty mcc_code are left out, so only countries that can be
                    // passed to UpdateServices are offered.
                    if (mcc != "")
                    {
                        countries.Add(country);
                    }
                }
                countries.Sort();
                return countries;
            }
        }

        public string UserSelectedServiceProviderId
        {
            get
            {
                return _userselectedserviceproviderid;
            }
            // Selects by ServiceId. An id that matches no provider changes nothing and raises no
            // event. If several providers share the id, the last match wins and the events fire
            // once per match.
            set
            {
                foreach (OnlineServiceProvider provider in _onlineserviceproviders)
                {
                    if (provider.ServiceId == value)
                    {
                        _userselectedserviceproviderid = value;
                        _userselectedserviceprovider = provider;
                        // The endpoint of the chosen provider replaces any URL set earlier through
                        // ProviderUrl.
                        _providerurl = provider.EndpointUrl;
                        OnPropertyChanged("ProviderUrl");
                        OnPropertyChanged("UserSelectedServiceProvider");
                        OnPropertyChanged("UserSelectedServiceProviderId");
                    }
                }
            }
        }

        /// <summary>
        /// Checks if Ovi is supported as online service provider
        /// </summary>
        public bool HasOvi
        {
            get
            {
                // True as soon as any provider has IsOvi set; an empty list gives false.
                foreach (OnlineServiceProvider provider in _onlineserviceproviders)
                {
                    if (provider.IsOvi)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void InitCountrySelection()
        {
            RegistryKey registry;

            //set default language
            try
            {
                // The UI culture comes from the machine-wide Culture value. A missing key, a
                // missing value or any exception all fall back to "en-GB".
                registry = Registry.LocalMachine.OpenSubKey(@"Software\Nokia\NokiaPhotos");
                if (registry != null)
                {
                    _locLang = (string)registry.GetValue("Culture", "en-GB");
                }
                else
                {
                    _locLang = "en-GB";
                }
            }
            catch (Exception)
            {
                _locLang = "en-GB";
            }

            // set current Country as surrent Country
            RegionInfo region = RegionInfo.CurrentRegion;

            // The current region is only a default. The user's Nation value under Geo, a Windows
            // GeoId, overrides it when a specific culture with that GeoId exists.
            registry = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo", true);
            if (registry != null)
            {
                try
                {
                    // A missing or non-numeric Nation value throws here, and the outer catch then
                    // keeps RegionInfo.CurrentRegion.
                    int iso = Convert.ToInt32((string)registry.GetValue("Nation"));
                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                    {
                        try
                        {
                            // Some culture LCIDs cannot build a RegionInfo; those cultures are
                            // skipped so the scan can go on.
                            RegionInfo reg = new RegionInfo(culture.LCID);
                            if (reg.GeoId == iso)
                            {
                                region = reg;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The three-letter ISO code, for example "GBR", is matched against the win_name
            // attributes. If no country matches, nothing is selected and no provider update runs.
            string country = IsoToCountryName(region.ThreeLetterISORegionName);
            if (country != "")
            {
                UserSelectedCountry = country;
            }
        }

        private void InitServiceProviderSelection()
        {
            // Picks the first list entry. AddServiceProvider places the IDS_SHARE_ON_OVI provider
            // at index 0, so that provider wins when present; otherwise the first provider the
            // update added is chosen.
            if (_onlineserviceproviders.Count > 0)
            {
                UserSelectedServiceProviderId = _onlineserviceproviders[0].ServiceId;
            }
        }

        /// <summary>
        /// Returns the currently selected online service provider
        /// </summary>
        public OnlineServiceProvider UserSelectedServiceProvider
        {
            get
            {
                return _userselectedserviceprovider;
            }
        }

        /// <summary>
        /// Returns online service provider URL
        /// </summary>
        public string ProviderUrl
        {
            get
            {
                return _providerurl;
            }
            set
            {
                // Lets a user type a URL by hand, for example for the user-defined "Other" entry;
                // the selected provider object stays unchanged.
                _providerurl = value;
                OnPropertyChanged("ProviderUrl");
            }
        }

        /// <summary>
        /// Returns or sets the country selected for SD session
        /// </summary>
        public string UserSelectedCountry
        {
            get
            {
                return _userselectedcountry;
            }
            set
            {
                // The order matters: the provider list is rebuilt for the new country first, and
                // the default provider is chosen from that fresh list afterwards.
                _userselectedcountry = value;
                // A name missing from the table gives an MCC of "", so the update runs with an
                // empty country code.
                UpdateServices(CountryNameToMcc(value), false);
                OnPropertyChanged("UserSelectedCountry");
                InitServiceProviderSelection();
            }
        }

        /// <summary>
        /// Converts ISO country code to Country Name
        /// </summary>
        /// <param name="isoId"></param>
        /// <returns></returns>
        private string IsoToCountryName(string isoId)
        {
            // Linear scan of country_list; the first entry whose win_name equals isoId gives its
            // eng_name, and "" means no match.
            XmlNode list = GetNode(_countrytable, "country_list");
            foreach (XmlNode node in list.ChildNodes)
            {
                string iso = node.Attributes.GetNamedItem("win_name").InnerText;
                string country = node.Attributes.GetNamedItem("eng_name").InnerText;
                if (isoId == iso)
                {
                    return country;
                }
            }
            return "";
        }

        /// <summary>
        /// Converts Country Name to MCC country code
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        private string CountryNameToMcc(string country)
        {
            // Exact, case-sensitive comparison against eng_name; the first match's mcc_code is
            // returned, and "" means the name was not found.
            XmlNode list = GetNode(_countrytable, "country_list");
            foreach (XmlNode node in list.ChildNodes)
            {
                string mcc = node.Attributes.GetNamedItem("mcc_code").InnerText;
                string eng_name = node.Attributes.GetNamedItem("eng_name").InnerText;
                if (eng_name == country)
                {
                    return mcc;
                }
            }
            return "";
        }

        /// <summary>
        /// List Of online service providers Ids
        /// </summary>
        public List<string> ServiceProviderIds
        {
            get
            {
                List<string> ids = new List<string>();

                // Keeps the order of the provider list, so the IDS_SHARE_ON_OVI provider, when
                // present, is the first id.
                if (_onlineserviceproviders != null)
                {
                    foreach (OnlineServiceProvider prov in _onlineserviceproviders)
                    {
                        ids.Add(prov.ServiceId);
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// Service Discovery Update
        /// 
        /// Depending on the Service Discovery type this method updates the list of online service providers
        /// 
        /// </summary>
        /// <param name="strLang">Three character MCC country code. Pass "" to for English common service providers. Pass 3 character language code for service discovery without country limitation</param>
        /// <param name="bForceUpdate">true to update regardless of NextUpdateTime registry value</param>
        public void UpdateServices(string strLang, bool bForceUpdate)
        {
            // The client id must be loaded before any request is built, because
            // CreateOnlineShareRequest writes _CdbId into the request.
            GetId();
            // The list is emptied and the change is announced first, so bound views show no stale
            // providers while the update runs.
            _onlineserviceproviders.Clear();

            OnPropertyChanged("OnlineServiceProviders");
            OnPropertyChanged("SelectedServiceProvider");
            OnPropertyChanged("ServiceProviderIds");
            OnPropertyChanged("HasOvi");
            switch (_discoverytype)
            {
                case DiscoveryType.OnlineShare:
                    // configure online share
                    if (bForceUpdate || (UpdateIsNeeded(strLang) == true))
                    {
                        // Before a fresh download, the cached registry tree and XML files for this
                        // country code are removed, so providers dropped by the server do not
                        // linger.
                        DeleteOldInformation(strLang);
                        if (GetOnlineShareData(strLang) == false)
                        {
                            // A failed download must not leave a next update time behind, because
                            // UpdateIsNeeded would then report the cache as fresh. Removing the
                            // value makes the next call try the server again.
                            DeleteNextUpdateTime(strLang);
                        }
                        else
                        {
                            foreach (OnlineServiceProvider prov in _onlineserviceproviders)
                            {
                                // Each successfully fetched provider is persisted so that later
                                // calls within the expiry window can use LoadFromRegistry.
                                prov.SaveToRegistry();
                            }
                        }
                    }
                    else
                    {
                        LoadFromRegistry(strLang);
                    }
                    // The user-defined "Other" entry is appended after cached and downloaded
                    // providers alike, so the online-share list always ends with it.
                    AddOther();
                    break;

                case DiscoveryType.XpressPrint:
                    // configure XpressPrint
                    GetXpressPrintData();
                    break;
            }
        }

        /// <summary>
        /// Delete all online service providers saved on a registry and in XML files.
        /// </summary>
        /// <param name="strLang"></param>
        private void DeleteOldInformation(string strLang)
        {
            try
            {
                // delete registry
                string strKey = @"Software\Nokia\NokiaPhotos\SD\" + strLang;
                // DeleteSubKeyTree is only called when the key exists; any other failure in this
                // method is swallowed.
                if (Registry.CurrentUser.OpenSubKey(strKey) != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(strKey);
                }

                // delete XMLs
                string strAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Nokia\NokiaPhotos\SD\" + strLang + @"\";
                DirectoryInfo dir = new DirectoryInfo(strAppDir);
                if (dir.Exists)
                {
                    foreach (FileInfo fi in dir.GetFiles("*.xml"))
                    {
                        fi.Delete();
                    }
                    // remove directory
                    dir.Delete();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads registry information of selected vendor language
        /// </summary>
        /// <param name="strLang"></param>
        private void LoadFromRegistry(string strLang)
        {
            string strRegistry = @"Software\Nokia\NokiaPhotos\SD\" + strLang;
            RegistryKey registry = Registry.CurrentUser.OpenSubKey(strRegistry);
            // A missing cache key leaves the list empty; UpdateServices still appends "Other"
            // afterwards.
            if (registry == null)
            {
                return;
            }
            // Each subkey name under the country key is taken as one provider id, and each
            // provider's ConfigFilePath points at its cached XML in the local application data
            // folder.
            foreach (string providerid in registry.GetSubKeyNames())
            {
                OnlineServiceProvider prov = new OnlineServiceProvider();
                prov.LoadFromRegistry(strLang, providerid);
                prov.ConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Nokia\NokiaPhotos\SD\" + strLang + @"\" + prov.ServiceId + @".xml";
                AddServiceProvider(prov);
            }
        }

        /// <summary>
        /// Gets application's operation id or creates a new one if needed
        /// </summary>
        private void GetId()
        {
            RegistryKey registry;
            try
            {
                // Opened writable so the ServiceId value can be written back. The SD key is
                // created on first run.
                registry = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos\SD", true);
                if (registry == null)
                {
                    registry = Registry.CurrentUser.CreateSubKey(@"Software\Nokia\NokiaPhotos\SD");
                }
                _CdbId = (string)registry.GetValue("ServiceId");
            }
            catch
            {
            }
            // The id is generated only once and then reused from the registry, so the server sees
            // the same client id across sessions.
            if (_CdbId == null)
            {
                string chars = "qwertyuiopasdfghjklzxcvbnm0123456789";
                _CdbId = NewId(32, chars);
                registry = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos\SD", true);
                registry.SetValue("ServiceId", _CdbId);
            }
        }

        /// <summary>
        /// Deletes SD update interval value
        /// </summary>
        /// <param name="strLang"></param>
        public void DeleteNextUpdateTime(string strLang)
        {
            try
            {
                // A null country code is ignored. A missing key or value throws inside the try and
                // is swallowed, so the method never reports failure.
                if (strLang != null)
                {
                    RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos\SD\" + strLang, true);
                    registry.DeleteValue("NextUpdateTime");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds "Other" option for providers list
        /// </summary>
        public void AddOther()
        {
            OnlineServiceProvider prov = new OnlineServiceProvider();
            prov.ServiceId = NPResourceUtilities.GetUIString("IDS_OTHER_SERVICE");
            prov.EndpointUrl = "http://";
            prov.UserDefined = true;
            AddServiceProvider(prov);
        }

        /// <summary>
        /// Loads single online share XML configuration
        /// </summary>
        /// <param name="strPath"></param>
        public void ParseSingleOnlineShareConfiguration(string strPath)
        {
            NPPerformanceTimer perfTimer = new NPPerformanceTimer(string.Format(System.Globalization.CultureInfo.InvariantCulture, "ParseSingleOnlineShareConfiguration: {0}", strPath));
            try
            {
                OnlineServiceProvider prov = new OnlineServiceProvider();
                XmlDocument cdbDoc = new XmlDocument();
                // Load or navigation failures are not caught here, so a missing endpoint_path or
                // service_id throws to the caller; the finally block still disposes the timer.
                cdbDoc.Load(strPath);

                XmlNode node;

                // parse saved values
                node = GetNode(cdbDoc, "configure_file/protocol_options/protocol/endpoint_path");
                prov.EndpointUrl = node.InnerText;

                node = GetNode(cdbDoc, "configure_file");
                node = node.Attributes.GetNamedItem("service_id");
                prov.ServiceId = node.InnerText;

                AddServiceProvider(prov);
            }
            finally
            {
                if (perfTimer != null)
                {
                    perfTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds service provider to list of online service providers unless it is already added
        /// </summary>
        /// <param name="prov"></param>
        private void AddServiceProvider(OnlineServiceProvider prov)
        {
            // The list is recreated if null, so this can be called before any update has run.
            if (_onlineserviceproviders == null)
            {
                _onlineserviceproviders = new List<OnlineServiceProvider>();
            }
            // The first provider added becomes the default selected id, unless an IDS_SHARE_ON_OVI
            // provider arrives later.
            if (_onlineserviceproviders.Count == 0)
            {
                _selectedproviderid = prov.ServiceId;
            }
            // Matched against the localized resource string. For example, with providers A, B and
            // then the matching one added in that order, the list becomes [match, A, B] and
            // _selectedproviderid ends as the match's id.
            if (prov.ServiceId == NPResourceUtilities.GetUIString("IDS_SHARE_ON_OVI"))
            {
                _onlineserviceproviders.Insert(0, prov);
                _selectedproviderid = prov.ServiceId;
            }
            else
            {
                // Adding does not check for an existing entry with the same ServiceId, so repeated
                // ids are kept as separate entries.
                _onlineserviceproviders.Add(prov);
            }

            OnPropertyChanged("OnlineServiceProviders");
            OnPropertyChanged("SelectedServiceProvider");
            OnPropertyChanged("ServiceProviderIds");
            OnPropertyChanged("HasOvi");
        }

        /// <summary>
        /// Get Online Share CDB data and updates Online Service Providers
        /// </summary>
        /// <param name="strLang"></param>
        /// <returns></returns>
        private bool GetOnlineShareData(string strLang)
        {
            byte[] request = CreateOnlineShareRequest(strLang);
            // The body is fully built before the request is opened, so ContentLength can be set to
            // its exact byte count as the request requires.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(CdbUrl);
            httpRequest.Method = "POST";
            httpRequest.ContentLength = request.Length;
            try
            {
                using (new NPPerformanceTimer("Update services"))
                {
                    Stream newStream = httpRequest.GetRequestStream();
                    newStream.Write(request, 0, request.Length);
                    newStream.Flush();
                    newStream.Close();

                    HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                    StreamReader readStream = new StreamReader(httpResponse.GetResponseStream());
                    using (readStream)
                    {
                        string strXml = readStream.ReadToEnd();
                        readStream.Close();
                        // The expiry in minutes is stored for the whole country before the
                        // providers are parsed; a response without expirationDelta gives an
                        // interval of 0 and stores no time.
                        double interval = SaveNextUpdateTime(strXml, strLang);

                        // A response without the expected details node makes parsing throw, and
                        // the catch below turns that into a false result.
                        List<OnlineServiceProvider> providers = GetServiceProviders(strXml, strLang, interval);
                        foreach (OnlineServiceProvider provider in providers)
                        {
                            AddServiceProvider(provider);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates XML CDB request for online share.
        /// </summary>
        /// <param name="strLang"></param>
        /// <returns></returns>
        private byte[] CreateOnlineShareRequest(string strLang)
        {
            XmlDocument xmlRequest = new XmlDocument();
            xmlRequest.CreateXmlDeclaration("1.0", "utf-8", "no");

            // create request node
            XmlNode request = GetOrCreateChildNode(xmlRequest, xmlRequest, "configurationRequest");
            AddAttribute(xmlRequest, request, "version", "1.0");
            AddAttribute(xmlRequest, request, "type", "shareonline");
            AddAttribute(xmlRequest, request, "xmlns", "http://configuration.example/protocol/configuration/v/1/0");

            // create client node
            XmlNode client = GetOrCreateChildNode(xmlRequest, request, "client");

            // create software node
            XmlNode software = GetOrCreateChildNode(xmlRequest, client, "software");
            AddAttribute(xmlRequest, software, "type", "preinstall");
            AddAttribute(xmlRequest, software, "version", "3.0");
            // The persistent client id from GetId identifies this installation to the server.
            AddAttribute(xmlRequest, software, "id", _CdbId);

            // create ditail node for country
            XmlNode details = GetOrCreateChildNode(xmlRequest, software, "details");
            XmlNode detail = GetOrCreateChildNode(xmlRequest, details, "detail");
            AddAttribute(xmlRequest, detail, "id", "selectedCountry");
            // The country code passed to UpdateServices is sent as the selectedCountry detail.
            AddAttribute(xmlRequest, detail, "value", strLang);

            // create hardware node
            XmlNode hardware = GetOrCreateChildNode(xmlRequest, client, "hardware");
            XmlNode model = GetOrCreateChildNode(xmlRequest, hardware, "identification");
            model.InnerText = "PCNokiaPhotos";

            XmlNode platform = GetOrCreateChildNode(xmlRequest, hardware, "platform");
            platform.InnerText = Environment.OSVersion.VersionString;

            XmlNode version = GetOrCreateChildNode(xmlRequest, hardware, "firmwareVersion");
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            version.InnerText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2}", v.Major, v.Minor, v.Build);

            // serialize
            StringBuilder builder = new StringBuilder();
            TextWriter writer = new StringWriter(builder);
            xmlRequest.Save(writer);

            // replace encoding
            string xml = builder.ToString();
            // A StringWriter reports UTF-16, so a declaration written through it says utf-16. The
            // label is rewritten to utf-8 to match the bytes actually sent.
            xml = xml.Replace("encoding=\"utf-16", "encoding=\"utf-8");

            // convert to byte array
            byte[] result = StringToUTF8ByteArray(xml);

            return result;
        }

        /// <summary>
        /// Gets XpressPrint services from CDB
        /// </summary>
        private void GetXpressPrintData()
        {
            return;
        }

        /// <summary>
        /// Saves next online share configuration update time in registry
        /// </summary>
        /// <param name="strXml"></param>
        /// <param name="strLang"></param>
        /// <param name="strProviderId"></param>
        private void SaveNextUpdateTime(string strXml, string strLang, string strProviderId)
        {
            // Same expiry handling as the two-argument overload, but written to the per-provider
            // subkey that UpdateIsNeeded(strLang, strProviderId) reads; all errors are swallowed.
            try
            {
                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.LoadXml(strXml);

                //  get response node
                XmlNode response = GetNode(xmlResponse, "configurationResponse");

                // get interval attribute
                if (response != null)
                {
                    XmlNode interval = response.Attributes.GetNamedItem("expirationDelta");
                    if (interval != null)
                    {
                        // convert time to interval
                        double time = Double.Parse(interval.Value, CultureInfo.InvariantCulture);
                        DateTime nextUpdateTime = DateTime.Now;
                        // expirationDelta is read as minutes, for example "1440" sets the next
                        // update one day after now.
                        nextUpdateTime = nextUpdateTime + TimeSpan.FromMinutes(time);
                        // create registry key
                        RegistryKey registry;
                        string strKey = @"Software\Nokia\NokiaPhotos\SD\" + strLang + @"\" + strProviderId;
                        registry = Registry.CurrentUser.OpenSubKey(strKey, true);
                        if (registry == null)
                        {
                            registry = Registry.CurrentUser.CreateSubKey(strKey);
                        }
                        // Stored as DateTime.ToBinary in a QWord value so that UpdateIsNeeded can
                        // restore it with DateTime.FromBinary.
                        registry.SetValue("NextUpdateTime", nextUpdateTime.ToBinary(), RegistryValueKind.QWord);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves nextupdate time for each online service provider in registry
        /// </summary>
        /// <param name="strXml"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        private double SaveNextUpdateTime(string strXml, string strLang)
        {
            // The interval stays 0 when the response has no configurationResponse root or no
            // expirationDelta, or when parsing fails; callers get 0 in every such case.
            double interval = 0;
            try
            {
                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.LoadXml(strXml);

                //  get response node
                XmlNode response = GetNode(xmlResponse, "configurationResponse");

                // get interval attribute
                if (response != null)
                {
                    XmlNode itvAttribute = response.Attributes.GetNamedItem("expirationDelta");
                    if (itvAttribute != null)
                    {
                        // convert time to interval
                        interval = Double.Parse(itvAttribute.Value, CultureInfo.InvariantCulture);
                        DateTime nextUpdateTime = DateTime.Now;
                        nextUpdateTime = nextUpdateTime + TimeSpan.FromMinutes(interval);
                        // create registry key
                        RegistryKey registry;
                        // Written to the country key itself, which is the key
                        // UpdateIsNeeded(strLang) checks.
                        string strKey = @"Software\Nokia\NokiaPhotos\SD\" + strLang;
                        registry = Registry.CurrentUser.OpenSubKey(strKey, true);
                        if (registry == null)
                        {
                            registry = Registry.CurrentUser.CreateSubKey(strKey);
                        }
                        registry.SetValue("NextUpdateTime", nextUpdateTime.ToBinary(), RegistryValueKind.QWord);
                    }
                }
            }
            catch
            {
            }
            return interval;
        }

        /// <summary>
        /// Checks if currently selected provider needs to be updated
        /// </summary>
        /// <param name="strLang"></param>
        /// <param name="strProviderId"></param>
        /// <returns></returns>
        public bool UpdateIsNeeded(string strLang, string strProviderId)
        {
            try
            {
                string strKey = @"Software\Nokia\NokiaPhotos\SD\" + strLang + @"\" + strProviderId;
                RegistryKey registry = Registry.CurrentUser.OpenSubKey(strKey, true);
                // Missing key, missing or zero time, a time already passed, or any error (such as
                // a value of another type failing the cast) all mean an update is needed.
                if (registry == null)
                {
                    return true;
                }
                long time = (long)registry.GetValue("NextUpdateTime", (long)0);
                // For example, a stored time of 10:00 checked at 10:05 is earlier than now, so the
                // result is true.
                if (time == 0 || DateTime.FromBinary(time) < DateTime.Now)
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if any language provider needs to be updated
        /// </summary>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public bool UpdateIsNeeded(string strLang)
        {
            try
            {
                RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos\SD\" + strLang, true);
                if (registry == null)
                {
                    return true;
                }
                long time = (long)registry.GetValue("NextUpdateTime", (long)0);
                // Same rule as the per-provider overload, but read from the country key that
                // UpdateServices uses to decide between downloading and LoadFromRegistry.
                if (time == 0 || DateTime.FromBinary(time) < DateTime.Now)
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets list of service providers from CDB configuration response
        /// </summary>
        /// <param name="strXml"></param>
        /// <param name="strLang"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        private List<OnlineServiceProvider> GetServiceProviders(string strXml, string strLang, double interval)
        {
            List<OnlineServiceProvider> providers = new List<OnlineServiceProvider>();
            XmlDocument xmlResponse = new XmlDocument();
            xmlResponse.LoadXml(strXml);

            // get service provider node
            XmlNode serviceproviders = GetNode(xmlResponse, "configurationResponse/clientConfiguration/details");
            // Only the first child of details with groupId "serviceProviders" is used, and the
            // method returns right after reading it; other groups are skipped.
            foreach (XmlNode node in serviceproviders.ChildNodes)
            {
                XmlNode attribute = node.Attributes.GetNamedItem("groupId");
                if (attribute != null)
                {
                    if (attribute.Name == "groupId" && attribute.Value == "serviceProviders")
                    {
                        // create service provider node
                        foreach (XmlNode serviceprovider in node.ChildNodes)
                        {
                            OnlineServiceProvider provider = new OnlineServiceProvider();
                            // parse service id
                            XmlNode attr = serviceprovider.Attributes.GetNamedItem("id");
                            // Each provider element's id attribute becomes ServiceId and its value
                            // attribute becomes ConfigUrl; an element without either attribute
                            // throws.
                            provider.ServiceId = attr.Value;

                            // parse url
                            attr = serviceprovider.Attributes.GetNamedItem("value");
                            provider.ConfigUrl = attr.Value;

                            provider.CountryCode = strLang;
                            provider.UpdateInterval = interval;
                            string strProviderDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Nokia\NokiaPhotos\SD\" + strLang;
                            string strConfigPath = strProviderDir + @"\" + provider.ServiceId + @".xml";
                            // The server-supplied id becomes part of a file name. For example, an
                            // id of "..\x" under "...\SD\250" resolves to "...\SD\x.xml", which is
                            // outside the folder, so that provider is dropped.
                            if (!IsPathInsideFolder(strProviderDir, strConfigPath))
                            {
                                continue;
                            }
                            provider.ConfigFilePath = strConfigPath;
                            providers.Add(provider);
                        }
                        return providers;
                    }
                }
            }
            return providers;
        }

        /// <summary>
        /// Update single online service provider configuration
        /// </summary>
        /// <param name="strLang"></param>
        /// <param name="provider"></param>
        private void UpdateServiceProvider(string strLang, OnlineServiceProvider provider)
        {
            try
            {
                // A provider's config file is downloaded only when its own next update time has
                // passed.
                if (UpdateIsNeeded(strLang, provider.ServiceId) == true)
                {
                    string strAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Nokia\NokiaPhotos\SD\" + strLang;
                    if (!Directory.Exists(strAppDir))
                    {
                        Directory.CreateDirectory(strAppDir);
                    }
                    string strFilePath = strAppDir + @"\" + provider.ServiceId + @".xml";
                    if (!IsPathInsideFolder(strAppDir, strFilePath))
                    {
                        return;
                    }
                    // An empty download leaves any existing file untouched and stores no new
                    // update time.
                    string strFile = GetConfigFile(provider.ConfigUrl);
                    if (strFile != "")
                    {
                        StreamWriter strWriter = File.CreateText(strFilePath);
                        strWriter.Write(strFile);
                        strWriter.Close();
                        // The provider's next update time comes from the expirationDelta in the
                        // downloaded config file, not from the list response.
                        SaveNextUpdateTime(strFile, strLang, provider.ServiceId);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Update list of online service providers
        /// </summary>
        /// <param name="strLang"></param>
        /// <param name="providers"></param>
        /// <returns></returns>
        private bool UpdateServiceProviders(string strLang, List<OnlineServiceProvider> providers)
        {
            // The result is true when at least one provider was skipped by the path check or
            // returned an empty download, and false when every file was written.
            bool bRet = false;
            string strAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Nokia\NokiaPhotos\SD\" + strLang;
            if (!Directory.Exists(strAppDir))
            {
                Directory.CreateDirectory(strAppDir);
            }

            foreach (OnlineServiceProvider provider in providers)
            {
                string strFilePath = strAppDir + @"\" + provider.ServiceId + @".xml";
                if (!IsPathInsideFolder(strAppDir, strFilePath))
                {
                    bRet = true;
                    continue;
                }
                string strFile = GetConfigFile(provider.ConfigUrl);
                if (strFile != "")
                {
                    // File.CreateText overwrites an existing cache file; write errors are not
                    // caught here and reach the caller.
                    StreamWriter strWriter = File.CreateText(strFilePath);
                    strWriter.Write(strFile);
                    strWriter.Close();
                }
                else
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Checks that a file path resolves to a location inside the given folder
        /// </summary>
        /// <param name="strFolder"></param>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        private static bool IsPathInsideFolder(string strFolder, string strFilePath)
        {
            // A separator is appended to the folder so that a sibling such as "...\SD\2501\x.xml"
            // does not pass as inside "...\SD\250". The comparison ignores case, like Windows
            // paths.
            string fullFolder = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(strFilePath);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets single CDB configuration file
        /// </summary>
        /// <param name="strUrl"></param>
        /// <returns></returns>
        private string GetConfigFile(string strUrl)
        {
            HttpWebRequest httpConfigRequest;
            HttpWebResponse httpConfigResponse;
            StreamReader readStreamConfig;
            try
            {
                using (new NPPerformanceTimer(string.Format(System.Globalization.CultureInfo.InvariantCulture, "GetConfigFile: {0}", strUrl)))
                {
                    httpConfigRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                    httpConfigRequest.Method = "GET";
                    // Any request, HTTP or read failure gives "", which callers treat as a failed
                    // download; an empty response body gives the same result.
                    httpConfigResponse = (HttpWebResponse)httpConfigRequest.GetResponse();
                    readStreamConfig = new StreamReader(httpConfigResponse.GetResponseStream());
                    using (readStreamConfig)
                    {
                        string strCfg = readStreamConfig.ReadToEnd();
                        readStreamConfig.Close();
                        return strCfg;
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        #region XmlTools
        private void AddAttribute(XmlDocument xmlRequest, XmlNode node, string name, string value)
        {
            XmlAttribute attr = xmlRequest.CreateAttribute(name);
            attr.Value = value;
            // The attribute is created by the owning document, as appending requires; appending a
            // name that already exists replaces that attribute's value.
            node.Attributes.Append(attr);
        }

        private XmlNode GetOrCreateChildNode(XmlDocument xmlRequest, XmlNode node, string name)
        {
            // An existing child of that name is returned instead of a second one, so this cannot
            // build sibling elements with the same name.
            XmlNode tmp = GetChildNode(node, name);
            if (tmp == null)
            {
                tmp = xmlRequest.CreateElement(name);
                node.AppendChild(tmp);
            }
            return tmp;
        }

        public static XmlNode GetChildNode(XmlNode node, string name)
        {
            // Searches direct children only and returns the first whose qualified Name matches
            // exactly, or null.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes.Item(i);
                if (child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }

        public static XmlNode GetNode(XmlDocument xmlDoc, string name)
        {
            // Walks a slash-separated path one level per segment; for example "a/b" finds the
            // first child "a" of the document, then the first "b" under it, and returns null as
            // soon as a segment is missing.
            string[] path = name.Split('/');
            XmlNode node = xmlDoc;
            foreach (string item in path)
            {
                node = GetChildNode(node, item);
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }
        #endregion

        /// <summary>
        /// Utility methods
        /// </summary>
        /// <param name="pXmlString"></param>
        /// <returns></returns>
        private byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            // GetBytes emits no byte-order mark, so the request body starts directly with the XML
            // text.
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        /// <summary>
        /// Returns random ID
        /// </summary>
        /// <param name="len"></param>
        /// <param name="chars"></param>
        /// <returns></returns>
        private string NewId(int len, string chars)
        {
            // Each of the len characters is drawn from chars independently; with 32 and the 36
            // lowercase letters and digits passed by GetId, the id is 32 characters long.
            Random rand = new Random();
            string id = "";
            for (int i = 0; i < len; i++)
            {
                id = id + chars[rand.Next(chars.Length)];
            }
            return id;
        }
    }
}
