/*
 * Loads a list of online print service providers and the countries they serve from an XML
 * document, fetched over HTTP or from a file: URL, and tracks which country and provider the user
 * has picked. Init reads an optional URL override from the current user's OnlinePrinting registry
 * key, downloads and parses the list, restores the choice saved by SaveSelection or falls back to
 * the first usable one, and then raises change events. Countries hold provider ids, and a provider
 * is found again by scanning the shared provider list. CancelInit aborts the HTTP download, and
 * the cause of any failure is left in Problem.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class ServiceProviderManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Providers parsed from the XML, each with a distinct non-empty InternalId; countries
        /// refer to them only by that id.
        /// </summary>
        List<ServiceProvider> _serviceproviders = null;
        /// <summary>
        /// Holds only countries with non-empty local and English names and at least one known
        /// provider, sorted by LocalName after parsing.
        /// </summary>
        List<Country> _countries = null;
        ServiceProvider _selectedprovider = null;
        /// <summary>
        /// The selection is kept as the country's LocalName, not as the Country object;
        /// GetSelectedCountry looks the object up again on every call.
        /// </summary>
        string _selectedcountry = null;
        string _url = null;
        Problem _problem = Problem.None;

        /// <summary>
        /// True only while Init runs, so CancelInit does nothing before or after initialisation.
        /// </summary>
        bool _initinprogress = false;

        /// <summary>
        /// The HTTP request is kept in a field so that CancelInit can abort it while GetResponse is
        /// blocked; an aborted request makes GetResponse throw a WebException with status
        /// RequestCanceled.
        /// </summary>
        HttpWebRequest _request = null;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            // After the provider list changes, a provider is chosen by default: if none is
            // selected, the first one of the selected country is taken, and SelectedProvider is
            // then announced. The nested call passes "SelectedProvider", so it does not reach this
            // branch again.
            if (prop == "ServiceProviders")
            {
                if (_selectedprovider == null)
                {
                    _selectedprovider = GetServiceProvider(GetSelectedCountry().ServiceProviders[0]);
                }
                OnPropertyChanged("SelectedProvider");
            }
        }
        #endregion

        #region Methods

        public ServiceProviderManager()
        {
            _serviceproviders = new List<ServiceProvider>();
            _selectedprovider = null;
            _countries = new List<Country>();
            _selectedcountry = null;
            _url = "";
            _problem = Problem.None;
        }

        /// <summary>
        /// Stores display names, the country's LocalName and the provider's ProviderName, which
        /// SetInitialValues matches by name on the next Init.
        /// </summary>
        public void SaveSelection()
        {

            RegistryKey key = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos");
            key = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting");
            key.SetValue("SelectedCountry", SelectedCountry, RegistryValueKind.String);
            key.SetValue("SelectedProvider", SelectedProvider, RegistryValueKind.String);
        }

        /// <summary>
        /// Returns true only when the list was downloaded and parsed and a country and provider
        /// could be selected. Every failure path clears _initinprogress before returning.
        /// </summary>
        public bool Init()
        {
            try
            {
                _initinprogress = true;
                RegistryKey key = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos");
                key = Helper.OpenOrCreateSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting");
                // A missing or empty UrlOverride value falls back to the built-in address below.
                string strurl = (string)key.GetValue("UrlOverride");
                if (strurl != null && strurl != "")
                {
                    _url = strurl;
                }
                else
                {
                    _url = "http://www.printservices.example/files/support/software/serviceproviders.xml";
                }

                string strList = ReadServiceProviderList();
                // An empty string means the download failed; ReadServiceProviderList has already
                // recorded the reason in _problem.
                if (strList == "")
                {
                    _initinprogress = false;
                    return false;
                }
                ParseXmlDocument(strList);
                if (SetInitialValues() == false)
                {
                    _initinprogress = false;
                    return false;
                }
                // ServiceProviders is raised last because its handler in OnPropertyChanged also
                // fills in a default provider and raises SelectedProvider.
                OnPropertyChanged("CountryList");
                OnPropertyChanged("ServiceProviders");
                _initinprogress = false;
                return true;
            }
            catch (Exception)
            {
                // Exceptions from parsing, such as malformed XML, also end up here, and in that
                // case _problem keeps its previous value.
                _initinprogress = false;
                return false;
            }
        }

        /// <summary>
        /// Builds a new list of local names on each read, in the sorted order of _countries.
        /// </summary>
        public List<string> CountryList
        {
            get
            {
                List<string> lst = new List<string>();
                foreach (Country c in _countries)
                {
                    lst.Add(c.LocalName);
                }
                return lst;
            }
        }

        /// <summary>
        /// Selection happens in two steps. First it tries the country and provider names saved in
        /// the registry, and the provider must belong to that country. Otherwise it takes the first
        /// country in sorted order that has a resolvable provider. Returns false only when no
        /// country yields a provider.
        /// </summary>
        private bool SetInitialValues()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\OnlinePrinting", true);
            if (key != null)
            {
                string strPreviouslySelectedCountry = (string)(key.GetValue("SelectedCountry"));
                string strPreviouslySelectedProvider = (string)(key.GetValue("SelectedProvider"));
                // A value missing from the registry comes back as null and passes this test, but
                // GetCountry(null) then finds nothing because every parsed country has a non-empty
                // LocalName, so the fallback below runs.
                if (strPreviouslySelectedCountry != "" && strPreviouslySelectedProvider != "")
                {
                    Country c = GetCountry(strPreviouslySelectedCountry);
                    ServiceProvider sp = GetServiceProvider(strPreviouslySelectedProvider, c);
                    if (c != null && sp != null)
                    {
                        _selectedcountry = c.LocalName;
                        _selectedprovider = sp;
                        return true;
                    }
                }
            }
            // Since ParseXmlDocument keeps only countries whose provider ids resolve, this
            // normally succeeds on the first country and returns false only when _countries is
            // empty.
            foreach (Country c in _countries)
            {
                foreach (string strKey in c.ServiceProviders)
                {
                    ServiceProvider sp = GetServiceProvider(strKey);
                    if (sp != null)
                    {
                        _selectedcountry = c.LocalName;
                        _selectedprovider = sp;
                        return true;
                    }
                }
            }
            return false;
        }

        private void ParseXmlDocument(string strData)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // downloaded document.
            doc.XmlResolver = null;
            doc.LoadXml(strData);

            //pc_online_printing
            XmlNode mainlist = Helper.GetChildNode(doc, "pc_online_printing", true);
            // service_provider_list
            XmlNode providerlist = Helper.GetChildNode(mainlist, "service_provider_list", true);
            for (int i = 0; i < providerlist.ChildNodes.Count; i++)
            {
                XmlNode node = providerlist.ChildNodes[i];
                //service_provider
                ServiceProvider provider = new ServiceProvider();
                provider.InternalId = Helper.GetAttributeAsString(node, "id", ""); 
                provider.ServiceId = Helper.GetAttributeAsString(node, "service_id", ""); 
                provider.PasswordChange = Helper.GetAttributeAsString(node, "passwd", "");
                provider.ProviderName = node.InnerText;
                provider.ServerAddress = Helper.GetAttributeAsString(node, "url", "");
                // A provider is kept only if its id is new and its id, service_id and url are all
                // non-empty; for a repeated id the first entry wins.
                if (GetServiceProvider(provider.InternalId) == null && 
                    provider.InternalId != "" && provider.ServiceId != "" && provider.ServerAddress != "")
                {
                    _serviceproviders.Add(provider);
                }
            }
            // country_list
            XmlNode countrylist = Helper.GetChildNode(mainlist, "country_list", true);
            for (int i = 0; i < countrylist.ChildNodes.Count; i++)
            {
                XmlNode cn = countrylist.ChildNodes[i];
                Country country = new Country();
                country.LocalName = Helper.GetAttributeAsString(cn, "local_name", ""); 
                country.EnglishName = Helper.GetAttributeAsString(cn, "english_name", "");
                country.LocaleCode = Helper.GetAttributeAsString(cn, "locale_code", "");
                // Countries without both a local and an English name are skipped entirely.
                if (country.LocalName != "" && country.EnglishName != "")
                {
                    for (int j = 0; j < cn.ChildNodes.Count; j++)
                    {
                        XmlNode pr = cn.ChildNodes[j];
                        // Comment nodes inside a country are skipped before their "id" attribute
                        // is read.
                        if (pr.NodeType != XmlNodeType.Comment)
                        {
                            string strid = Helper.GetAttributeAsString(pr, "id", "");
                            // Ids that do not name a provider kept above are dropped, so every id
                            // stored in a country resolves later.
                            if (GetServiceProvider(strid) != null)
                            {
                                country.ServiceProviders.Add(strid);
                            }
                        }
                    }
                    // A country left with no usable provider is not added, which keeps
                    // ServiceProviders[0] valid for every listed country.
                    if (country.ServiceProviders.Count > 0)
                    {
                        _countries.Add(country);
                    }
                }
            }
            // Sorting by LocalName fixes the order used by CountryList and by the fallback in
            // SetInitialValues.
            _countries.Sort(CompareCountries);
        }

        /// <summary>
        /// Nulls sort before any country; otherwise the local names are compared with
        /// string.CompareTo, which is culture-sensitive.
        /// </summary>
        private static int CompareCountries(Country a, Country b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return 0;
                }
                return -1;
            }
            if (b == null)
            {
                return 1;
            }
            return a.LocalName.CompareTo(b.LocalName);
        }

        public ServiceProvider GetSelectedServiceProvider()
        {
            return _selectedprovider;
        }

        /// <summary>
        /// Finds a provider by its display name, searching only the providers listed for the given
        /// country; a null country gives null.
        /// </summary>
        private ServiceProvider GetServiceProvider(string strProviderName, Country cty)
        {
            if (cty == null)
            {
                return null;
            }
            foreach (string strKey in cty.ServiceProviders)
            {
                ServiceProvider sp = GetServiceProvider(strKey);
                if (sp != null && sp.ProviderName == strProviderName)
                {
                    return sp;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by InternalId that returns the first match, or null when nothing matches.
        /// </summary>
        private ServiceProvider GetServiceProvider(string strInternalId)
        {
            foreach (ServiceProvider p in _serviceproviders)
            {
                if (p.InternalId == strInternalId)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the stored LocalName to a Country; gives null when nothing is selected or the
        /// name is unknown.
        /// </summary>
        public Country GetSelectedCountry()
        {
            foreach (Country c in _countries)
            {
                if (c.LocalName == SelectedCountry)
                {
                    return c;
                }
            }
            return null;
        }

        private Country GetCountry(string strLocalName)
        {
            foreach (Country c in _countries)
            {
                if (c.LocalName == strLocalName)
                {
                    return c;
                }
            }
            return null;
        }
        #endregion

        #region Properties

        public Problem Problem
        {
            get { return _problem; }
        }
        public string SelectedCountry
        {
            get
            {
                return _selectedcountry;
            }
            set
            {
                // The provider is cleared before ServiceProviders is raised so that
                // OnPropertyChanged picks the new country's first provider instead of keeping one
                // from the old country.
                if (_selectedcountry != value)
                {
                    _selectedcountry = value;
                    _selectedprovider = null;
                    OnPropertyChanged("SelectedCountry");
                    OnPropertyChanged("ServiceProviders");
                }
            }
        }

        
        /// <summary>
        /// Returns the display names of the selected country's providers, or an empty list when no
        /// country is selected.
        /// </summary>
        public List<string> ServiceProviders
        {
            get
            {
                List<string> lst = new List<string>();
                Country c = GetSelectedCountry();
                if (c != null)
                {
                    foreach (string strKey in c.ServiceProviders)
                    {
                        ServiceProvider sp = GetServiceProvider(strKey);
                        // No null check is needed here because ParseXmlDocument stored only ids
                        // that resolve to a provider.
                        lst.Add(sp.ProviderName);
                    }
                }
                return lst;
            }
        }

        public string SelectedProvider
        {
            get
            {
                if (_selectedprovider != null)
                {
                    return _selectedprovider.ProviderName;
                }
                return null;
            }
            set
            {
                // A name not offered by the selected country sets the provider to null, and the
                // change is announced anyway.
                _selectedprovider = GetServiceProvider(value, GetSelectedCountry());
                OnPropertyChanged("SelectedProvider");
            }
        }

        #endregion

        #region Methods Internet

        /// <summary>
        /// Only the HTTP request can be aborted; the file: branch of ReadServiceProviderList never
        /// stores its request in _request.
        /// </summary>
        public void CancelInit()
        {
            if (_initinprogress)
            {
                if (_request != null)
                {
                    _request.Abort();
                }
            }
        }

        /// <summary>
        /// Returns the whole response body as a string, or "" on any failure after setting
        /// _problem. URLs starting with "file:" are read through FileWebRequest and anything else
        /// goes through HttpWebRequest.
        /// </summary>
        private string ReadServiceProviderList()
        {
            string funcResult = "";

            if (_url.StartsWith("file:"))
            {
                FileWebRequest _requestfile = (FileWebRequest)WebRequest.Create(_url);
                try
                {
                    StreamReader sr = null;
                    FileWebResponse myFileWebResponse = (FileWebResponse)_requestfile.GetResponse();
                    using (sr = new StreamReader(myFileWebResponse.GetResponseStream()))
                    {
                        funcResult = sr.ReadToEnd();
                        sr.Close();
                        return funcResult;
                    }
                }
                catch (Exception)
                {
                    // Any failure to read a local file is reported as NoConnection.
                    _problem = Problem.NoConnection;
                    return "";
                }
            }

            _request = (HttpWebRequest)WebRequest.Create(_url);

            _request.Method = "GET";
            _request.AllowAutoRedirect = true;

            try
            {
                HttpWebResponse response = (HttpWebResponse)_request.GetResponse();

                StreamReader strmreader = new StreamReader(response.GetResponseStream());
                using (strmreader)
                {
                    funcResult = strmreader.ReadToEnd();
                    strmreader.Close();
                    return funcResult;
                }
            }
            catch (WebException exc)
            {
                // A DNS failure counts as no connection, an abort from CancelInit counts as
                // cancelled, and every other WebException status counts as the server not
                // responding.
                switch (exc.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        _problem = Problem.NoConnection;
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        _problem = Problem.Cancelled;
                        break;
                    default:
                        _problem = Problem.ServerNotResponding;
                        break;
                }
                return "";
            }
            catch (Exception)
            {
                _problem = Problem.ServerNotResponding;
                return "";
            }
        }

        #endregion
    }
}
