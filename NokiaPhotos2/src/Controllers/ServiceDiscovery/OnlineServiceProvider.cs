/*
 * Describes one online sharing service and works out its endpoint URL from an XML configuration
 * file, downloading that file only when it is due. Reading EndpointUrl runs LoadConfiguration,
 * which checks a per-user registry key built from country code and service id for the next update
 * time. When an update is due, it fetches the file over HTTP GET, writes it to ConfigFilePath and
 * stores a new next update time. It then parses the local file for the endpoint path. CountryCode,
 * ServiceId and ConfigFilePath must be set before EndpointUrl is first read, because they name the
 * registry key and the file.
 */
using System;
using System.Xml;
using System.IO;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Dialogs;
using Microsoft.Win32;
using System.Net;

namespace Nokia.NokiaPhotos.Controllers.ServiceDiscovery
{
    public class OnlineServiceProvider
    {
        #region Variables
        string _configUrl;
        string _serviceId;
        string _countryCode;
        string _endpointUrl;
        string _configFilePath;
        /// <summary>
        /// Minutes between configuration downloads; zero makes the next update due at once.
        /// </summary>
        double _updateInterval;
        NPWebServiceType _serviceType;
        /// <summary>
        /// In-memory next update time, set by UpdateInterval and LoadFromRegistry; UpdateIsNeeded
        /// decides from the registry value instead.
        /// </summary>
        DateTime _nextUpdateTime;
        /// <summary>
        /// When true, the provider never downloads or parses configuration and SaveToRegistry
        /// writes nothing.
        /// </summary>
        bool _userDefined;
        bool _isOvi;
        /// <summary>
        /// Set only after a successful parse; once true, later EndpointUrl reads return the cached
        /// value with no file or network access.
        /// </summary>
        bool _fullyLoaded;
        #endregion

        /// <summary>
        /// Starts unloaded and not user defined, with empty strings and Blog as the service type.
        /// </summary>
        public OnlineServiceProvider()
        {
            _configUrl = "";
            _serviceId = "";
            _countryCode = "";
            _endpointUrl = "";
            _configFilePath = "";
            _updateInterval = 0;
            _serviceType = NPWebServiceType.Blog;
            _fullyLoaded = false;
            _userDefined = false;
            _isOvi = false;
        }

        /// <summary>
        /// Returns whether the web service is an OVI type
        /// </summary>
        public bool IsOvi
        {
            get { return _isOvi; }
            set { _isOvi = value; }
        }

        /// <summary>
        /// Returns whether the web service is user defined
        /// </summary>
        public bool UserDefined
        {
            get { return _userDefined; }
            set { _userDefined = value; }
        }

        /// <summary>
        /// Get the config URL
        /// </summary>
        public string ConfigUrl
        {
            get { return _configUrl; }
            set { _configUrl = value; }
        }


        /// <summary>
        /// Get service ID
        /// </summary>
        public string ServiceId
        {
            get { return _serviceId; }
            set
            {
                // Either the fixed literal id or its localized UI string is accepted, and both are
                // stored as the localized string, so IsOvi stays consistent with the id.
                if (value == "OviShare" || value == Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_SHARE_ON_OVI"))
                {
                    _serviceId = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_SHARE_ON_OVI");
                    _isOvi = true;
                }
                else
                {
                    _serviceId = value;
                    _isOvi = false;
                }
            }
        }


        /// <summary>
        /// Get the country code
        /// </summary>
        public string CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }


        /// <summary>
        /// Get the endpoint URL
        /// </summary>
        public string EndpointUrl
        {
            get
            {
                // The getter has side effects: the first read may do a blocking HTTP download and
                // a file write.
                LoadConfiguration();
                return _endpointUrl;
            }
            set
            {
                if (_serviceId == "Flickr")
                {
                    // remove the /1.0 from the path for Flickr            
                    _endpointUrl = value.Replace("/1.0", "");
                }
                else
                {
                    _endpointUrl = value;
                }
            }
        }

        /// <summary>
        /// Get the full path of the config file
        /// </summary>
        public string ConfigFilePath
        {
            get { return _configFilePath; }
            set { _configFilePath = value; }
        }

        /// <summary>
        /// Get service type
        /// </summary>
        public NPWebServiceType ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; }
        }

        /// <summary>
        /// Get the  interval of config update
        /// </summary>
        public double UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                _updateInterval = value;

                // Example: an interval of 60 set at 10:00 gives a next update time of 11:00.
                _nextUpdateTime = DateTime.Now + TimeSpan.FromMinutes(_updateInterval);
            }
        }

        /// <summary>
        /// Get the config file via URL and parse it
        /// </summary>
        void LoadConfiguration()
        {
            if (_fullyLoaded || _userDefined) return;

            if (UpdateIsNeeded())
            {
                // Retrieve configure file
                string strXml = GetConfiguration();
                // An empty string means the download failed; returning skips parsing any older
                // cached file and leaves _fullyLoaded false, so the next read tries again.
                if (strXml != "")
                {
                    // The folder is created first because File.CreateText needs an existing
                    // directory.
                    FileInfo fileInfo = new FileInfo(_configFilePath);
                    DirectoryInfo di = new DirectoryInfo(fileInfo.DirectoryName);
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                    // Save the config file into config folder            
                    StreamWriter sw = File.CreateText(_configFilePath);
                    sw.Write(strXml);
                    sw.Close();

                    // The next update time is recorded only after the new file has been written.
                    SaveNextUpdateTime();
                }
                else
                {
                    return;
                }
            }
        
            // Reached after a fresh download or when no update is due, in which case the
            // previously saved file is parsed.
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops Load from fetching external resources that the document
            // references.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_configFilePath);
            XmlNode nodeEndPoint = ServiceDiscoveryController.GetNode(xmlDoc, "configure_file/protocol_options/protocol/endpoint_path");
            // Assigned through the property so the setter's path rewrite for the Flickr id
            // applies.
            EndpointUrl = nodeEndPoint.InnerText;

            _fullyLoaded = true;
        }

        /// <summary>
        /// Returns the whole response body, or "" on any exception, including the WebException that
        /// GetResponse throws for error status codes.
        /// </summary>
        private string GetConfiguration()
        {
            try
            {
                using (new NPPerformanceTimer("GetConfiguration: " + _configUrl))
                {
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(_configUrl);
                    request.Method = "GET";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    string strXml;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        strXml = reader.ReadToEnd();

                        reader.Close();
                    }

                    return strXml;
                }
            }
            catch(Exception)
            {}
            return "";
        }

        public void SaveToRegistry()
        {
            try
            {
                // Sits inside the try, but the early return needs no handling; any registry
                // failure below is swallowed silently.
                if (_userDefined) return;
                
                // The key layout must match LoadFromRegistry, UpdateIsNeeded and
                // SaveNextUpdateTime, or saved values will not be found.
                string strKey = "Software\\Nokia\\NokiaPhotos\\SD\\" + _countryCode + "\\" + _serviceId;
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(strKey, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(strKey);
                }

                // ServiceId returns the normalized value, so an id given as the literal is saved
                // as the localized string.
                rk.SetValue("ServiceId", ServiceId);
                rk.SetValue("ConfigUrl", ConfigUrl);
            }
            catch
            { }
        }

        /// <summary>
        /// strLang is used only to build the key, and CountryCode is not set here; if the key is
        /// missing, every field keeps its current value.
        /// </summary>
        public void LoadFromRegistry(string strLang, string strId)
        {
            try
            {
                string strKey = "Software\\Nokia\\NokiaPhotos\\SD\\" + strLang + "\\" + strId;
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(strKey, true);
                if (rk == null)
                {
                    return;
                }

                // Assigning through the property runs the id normalization again.
                ServiceId = (string)rk.GetValue("ServiceId");
                ConfigUrl = (string)rk.GetValue("ConfigUrl");

                // A missing value defaults to 0, which FromBinary turns into DateTime.MinValue.
                long nextTimeInBinary = (long)rk.GetValue("NextUpdateTime", 0L);
                _nextUpdateTime = DateTime.FromBinary(nextTimeInBinary);
            }
            catch
            { }
        }

        /// <summary>
        /// Returns true when the key or value is missing, the value is zero, the stored time has
        /// passed, or reading throws, for example when the value is not a long.
        /// </summary>
        private bool UpdateIsNeeded()
        {
            try
            {
                string strKey = "Software\\Nokia\\NokiaPhotos\\SD\\" + _countryCode + "\\" + _serviceId;
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(strKey, true);
                if (rk == null)
                {
                    return true;
                }

                long nextTimeInBinary = (long)rk.GetValue("NextUpdateTime", 0L);
                if (nextTimeInBinary == 0 || DateTime.FromBinary(nextTimeInBinary) < DateTime.Now) 
                    return true;
            }
            catch
            {
                return true;
            }

            return false;
        }

        private void SaveNextUpdateTime()
        {
            try
            {
                // Computed from the current interval, so an interval of 0 makes the next load
                // download again.
                DateTime updateTime = DateTime.Now + TimeSpan.FromMinutes(_updateInterval); 

                string strKey = "Software\\Nokia\\NokiaPhotos\\SD\\" + _countryCode + "\\" + _serviceId;
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(strKey, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(strKey);
                }
                // Stored as QWord via ToBinary, the format that UpdateIsNeeded and
                // LoadFromRegistry read back with FromBinary.
                rk.SetValue("NextUpdateTime", updateTime.ToBinary(), RegistryValueKind.QWord);
            }
            catch (Exception)
            { }
        }
    }
}
