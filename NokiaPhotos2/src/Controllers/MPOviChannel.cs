/*
 * Keeps the user's photo-sharing service accounts and their channels, and saves and loads them as
 * XML in the per-user local application data folder. The controller loads the account list when it
 * is built and writes it back after each add, update or delete, copying the previous file to a
 * backup first. Each account makes its own service client on first use, pointed at the address
 * stored with it. Account and channel calls log in before the request and log out after it. The
 * password is written to the file only in protected form.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Nokia.NokiaPhotos.Controllers;
using Nokia.PCFramework.OviShareNet;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Holds only a channel title; the channel list is rebuilt from the service on each
    /// LoadChannels call.
    /// </summary>
    public class NPOviChannel
    {
        private string _name = "";

        public NPOviChannel(string strName)
        {
            _name = strName;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    public class NPOviAccount
    {
        private string _userName = "";
        private string _password = "";
        private int _imageSize;
        /// <summary>
        /// This initializer also runs when the serializer builds an account, so it reads the
        /// registry each time; a ServiceUrl element in the file then replaces it.
        /// </summary>
        private string _serviceUrl = NPOviController.DefaultServiceUrl;
        private List<NPOviChannel> _channels = new List<NPOviChannel>();

        public NPOviAccount()
        {
        }

        private OviShareNet _oviShare;
        /// <summary>
        /// Created once per account and cached, so changing ServiceUrl after the first call leaves
        /// the existing client on the old address.
        /// </summary>
        private OviShareNet OviShare
        {
            get
            {
                if (_oviShare == null)
                {
                    _oviShare = NPOviController.CreateOviShare(_serviceUrl);
                }
                return _oviShare;
            }
        }


        public NPOviAccount(string userName, string password, int imageSize)
        {
            _userName = userName;
            _password = password;
            _imageSize = imageSize;
        }

        public bool LogIn()
        {
            return OviShare.LogIn(_userName, _password);
        }

        public void LogOut()
        {
            OviShare.SignOut();
        }

        /// <summary>
        /// LogIn must come first: it goes through OviShare, which creates _oviShare, and the next
        /// lines use the field directly.
        /// </summary>
        public void LoadChannels()
        {
            // Any failure is swallowed. The list may then be empty or partly filled, and the
            // log-out is skipped.
            try
            {
                LogIn();

                _channels.Clear();
                Channels chs = _oviShare.GetContributableChannels();

                for (int c = 0; c < chs.channels.Count; ++c)
                {
                    _channels.Add(new NPOviChannel(chs.channels[c].channelTitle));
                }

                LogOut();
            }
            catch (Exception)
            {                
            }
        }

        public bool AddChannel(string strName, bool bPrivate)
        {
            LogIn();
            bool response = OviShare.CreateChannel(strName, bPrivate);

            // Runs before the log-out, so the organise page is refreshed while the session is
            // still open.
            NPUIGlobals.PageOrganise.UpdateOviSources();

            LogOut();

            return response;
        }

        public void RemoveChannel(string strName)
        {
            LogIn();
            OviShare.DeleteChannel(strName);

            NPUIGlobals.PageOrganise.UpdateOviSources();

            LogOut();
        }

        public List<NPOviChannel> GetChannels()
        {
            return _channels;
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Kept out of the XML so the plain password is never written. StoredPassword carries it
        /// under the Password element name instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// The password as the accounts file holds it (its Password element): protected for the current user.
        /// A file written before holds it as plain text, which is read as it is.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Password")]
        public string StoredPassword
        {
            // The value is encrypted with the Windows data protection API for the current user and
            // Base64-encoded, so only that user can read it back.
            get { return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(_password), null, DataProtectionScope.CurrentUser)); }
            set
            {
                // Plain text that is not Base64 throws in FromBase64String. Text that happens to
                // be Base64 throws in Unprotect. Either way the catch keeps the value as written.
                try
                {
                    _password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
                }
                catch (Exception)
                {
                    _password = value;
                }
            }
        }

        public int ImageSize
        {
            get { return _imageSize; }
            set { _imageSize = value; }
        }

        /// <summary>
        /// Address of the sharing service's REST API (ending in "/"), stored with the account
        /// </summary>
        public string ServiceUrl
        {
            get { return _serviceUrl; }
            set { _serviceUrl = value; }
        }

    }

    /// <summary>
    /// Serialized as an OviAccounts root element with one element per account.
    /// </summary>
    [Serializable]
    public class OviAccounts : List<NPOviAccount>
    {
    }

    public class NPOviController
    {
        // Sharing-service developer credentials and default address, as the transfer plugin uses them
        internal const string OVI_SHARE_API_KEY = "YOUR_OVI_SHARE_API_KEY";
        internal const string OVI_SHARE_SECRET_KEY = "YOUR_OVI_SHARE_SECRET_KEY";
        internal const string OVI_SHARE_URI = "http://share.qa.ovi.com/api/rest/1.0/";
        private const int SERVER_RESPONSE_TIMEOUT = 100000000;
        // Registry value (under HKCU\Software\Nokia\NokiaPhotos) overriding the address above
        private const string OVI_SHARE_URI_OVERRIDE = "OviShareUrlOverride";

        /// <summary>
        /// The address of new accounts and of the registration client: the program's registry key may name
        /// another one (for example a local server)
        /// </summary>
        internal static string DefaultServiceUrl
        {
            get
            {
                // A missing key or an empty or absent value both fall back to OVI_SHARE_URI.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos"))
                {
                    string szOverride = key != null ? key.GetValue(OVI_SHARE_URI_OVERRIDE) as string : null;
                    return String.IsNullOrEmpty(szOverride) ? OVI_SHARE_URI : szOverride;
                }
            }
        }

        /// <summary>
        /// Creates a sharing-service client for the given service address; every call needs Initialize first
        /// </summary>
        internal static OviShareNet CreateOviShare(string serviceUrl)
        {
            OviShareNet oviShare = new OviShareNet();
            // The same credentials and timeout are used for every address.
            oviShare.Initialize(OVI_SHARE_API_KEY, OVI_SHARE_SECRET_KEY, serviceUrl, SERVER_RESPONSE_TIMEOUT);
            return oviShare;
        }

        private string _accountFile = "";
        private OviAccounts _accounts;

        public NPOviController()
        {
            // Created on first run so SaveAccounts can write the file without checking for the
            // folder.
            String DataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Nokia\\NokiaPhotos";
            if (!System.IO.Directory.Exists(DataPath))
            {
                System.IO.Directory.CreateDirectory(DataPath);
            }

            _accountFile = DataPath + "\\OviAccounts.xml";

            LoadAccounts();
        }
        
        private OviShareNet _oviShare;
        private OviShareNet OviShare
        {
            get
            {
                if (_oviShare == null)
                {
                    // Registration and captcha go to the address of the first stored account, if any
                    _oviShare = CreateOviShare(_accounts.Count > 0 ? _accounts[0].ServiceUrl : DefaultServiceUrl);
                }
                return _oviShare;
            }
        }

        public void SaveAccounts()
        {
            try
            {
                // Overwrites any earlier backup, so the .bak file always holds the last saved
                // state before this one.
                System.IO.File.Copy(_accountFile, _accountFile + ".bak", true);
            }
            catch (System.IO.FileNotFoundException)
            {
                //file not created yet
            }
            
            System.Xml.Serialization.XmlSerializer writer =
                new System.Xml.Serialization.XmlSerializer(typeof(OviAccounts));
            System.IO.TextWriter file = new System.IO.StreamWriter(_accountFile);
            writer.Serialize(file, _accounts);
            file.Close();
        }

        public void LoadAccounts()
        {
            System.Xml.Serialization.XmlSerializer reader =
                new System.Xml.Serialization.XmlSerializer(typeof(OviAccounts));

            // An unreadable or malformed file gives an empty list. The next save then copies that
            // file to .bak before replacing it.
            try
            {
                if (System.IO.File.Exists(_accountFile))
                {
                    System.IO.FileStream file = new System.IO.FileStream(_accountFile, System.IO.FileMode.Open);
                    _accounts = (OviAccounts)reader.Deserialize(file);
                    file.Close();
                    file = null;
                }
                else
                {
                    _accounts = new OviAccounts();
                }
            }
            catch (Exception)
            {
                _accounts = new OviAccounts();
            }
        }

        public bool Register(string UserId, string Password, string Email, string CityName, int CapchaId, string CapchaCode)
        {
            return OviShare.Register(UserId, Password, Email, CapchaId, CapchaCode);
        }

        public Captcha GetCaptcha()
        {
            return OviShare.GetCaptcha();
        }

        /// <summary>
        /// The account is stored only if the service accepts the credentials. On a refused log-in
        /// nothing changes and false is returned.
        /// </summary>
        public bool AddAccount(string userName, string password, int imageSize)
        {
            bool response = false;

            NPOviAccount account = new NPOviAccount(userName, password, imageSize);
            if (account.LogIn())
            {
                account.LogOut();
                _accounts.Add(account);
                NPUIGlobals.PageOrganise.UpdateOviSources();
                SaveAccounts();
                response = true;
            }

            return response;
        }

        /// <summary>
        /// The caller edits the account in place before this runs. When the server refuses the
        /// log-in, or a service exception is thrown, LoadAccounts reloads the file. That drops
        /// those edits and replaces every account object in the list.
        /// </summary>
        public bool UpdateAccount(NPOviAccount account, bool connectToServer)
        {
            bool response = false;
            try
            {
                if (connectToServer)
                {
                    if (account.LogIn())
                    {
                        account.LogOut();
                        SaveAccounts();
                        response = true;
                    }
                    else
                    {
                        LoadAccounts();
                    }
                }
                else
                {
                    // Without connecting, the edits are saved as they are, but the method still
                    // returns false.
                    SaveAccounts();
                }
            }
            catch (OviShareNetAPIException e)
            {
                LoadAccounts();
                // Rethrown after the reload, so the caller still sees the service error.
                throw e;
            }

            return response;
        }

        public void DeleteAccount(NPOviAccount account)
        {
            // Removes by reference, since the type does not override Equals. An account not in the
            // list leaves the list as it was, but the page refresh and save still happen.
            _accounts.Remove(account);
            NPUIGlobals.PageOrganise.UpdateOviSources();
            SaveAccounts();
        }

        public OviAccounts Accounts
        {
            get { return _accounts; }
            // Replacing the list is not written to disk until SaveAccounts is called.
            set { _accounts = value; }
        }

    }
}
