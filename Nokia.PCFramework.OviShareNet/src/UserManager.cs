using System;
using System.Collections;
using System.Security;

namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// Handles login, register.
    /// </summary>
    internal class UserManager
    {
        #region Internal properties
        /// <summary>
        /// Current logged user ID.
        /// </summary>
        private string m_strUserId;

        /// <summary>
        /// Current logged user password.
        /// </summary>
        private string m_strPassword;

        /// <summary>
        /// Current logged user token.
        /// </summary>
        private string m_strToken;

        /// <summary>
        /// Rest manager.
        /// </summary>
        private RESTManager m_RESTManager;

        /// <summary>
        /// HTTP request paramater list.
        /// </summary>
        private Hashtable m_hParamList;
        #endregion

        #region Init
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="RESTManager"></param>
        public UserManager(ref RESTManager RESTManager)
        {
            // The shared RESTManager is kept so login and the other user calls go through the same
            // connection as media and channels.
            m_RESTManager = RESTManager;

            // Empty strings, not null, mean no user is signed in; GetSignedInUserId and SignOut
            // rely on that.
            m_strUserId = "";
            m_strPassword = "";
            m_strToken = "";

            m_hParamList = new Hashtable();
        }
        #endregion

        #region Public API

        /// <summary>
        /// Gets current logged user ID.
        /// </summary>
        public string UserID
        {
            get
            {
                return m_strUserId;
            }
        }

        /// <summary>
        /// Gets current logged user password.
        /// </summary>
        public string Password
        {
            get
            {
                return m_strPassword;
            }
        }

        /// <summary>
        /// Gets current logged user token.
        /// </summary>
        public string Token
        {
            get
            {
                return m_strToken;
            }
        }
        /// <summary>
        /// Logs in user with provided email and password.
        /// </summary>
        public bool Authenticate(string UserId, string Password)
        {
            // The ID and password are stored only after a successful login, together with the
            // token, so a failed login leaves all three as they were.
            m_hParamList.Clear();

            // The password is the only parameter; the user ID goes in the path.
            m_hParamList.Add("password", Password);

            string ResponseContent = m_RESTManager.SendRequest(string.Format("members/{0}/token", UserId), m_hParamList, "POST");

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            Auth auth = (Auth)Utility.Deserialize(typeof(Auth), ResponseContent);
            // Every later call that needs a token reads this value, so only a successful login
            // replaces it.
            m_strUserId = UserId;
            m_strPassword = Password;
            m_strToken = auth.token;
            return true;
        }

        /// <summary>
        /// Registers a new user with certain user ID and password.
        /// </summary>
        public bool Register(string UserId, string Password, string Email, int CapchaId, string CapchaCode, string Mobile)
        {
            m_hParamList.Clear();
            m_hParamList.Add("password", Password);
            m_hParamList.Add("email", Email);
            // The captcha ID is sent as decimal text; Mobile is always added, as an empty string
            // when not given.
            m_hParamList.Add("captchaid", CapchaId.ToString());
            m_hParamList.Add("captchacode", CapchaCode);
            m_hParamList.Add("mobile", Mobile);

            // Registration uses PUT on the member path itself, with the new user ID in the URL.
            string ResponseContent = m_RESTManager.SendRequest(string.Format("members/{0}", UserId), m_hParamList, "PUT");

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }
            return true;
        }

        /// <summary>
        /// Retrives the size of current user's space.
        /// </summary>
        public SpaceInfo GetSpaceInfo()
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", m_strToken);
            // The fixed value "limits" tells the stats endpoint which part to return.
            m_hParamList.Add("data", "limits");

            // The user ID and token come from the last login, so this call only works after
            // Authenticate has succeeded.
            string ResponseContent = m_RESTManager.SendRequest(string.Format("members/{0}/stats?", m_strUserId), m_hParamList, "GET");

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            return (SpaceInfo)Utility.Deserialize(typeof(SpaceInfo), ResponseContent);
        }

        /// <summary>
        /// User get contacts interface.
        /// </summary>
        public Members GetContacts()
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", m_strToken);
            string ResponseContent = m_RESTManager.SendRequest(string.Format("members/{0}/contacts?", m_strUserId), m_hParamList, "GET");
            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }
            return (Members)Utility.Deserialize(typeof(Members), ResponseContent);
        }
       
        /// <summary>
        /// Signs out current user.
        /// </summary>
        public void SignOut()
        {
            // Sign-out only clears the local fields; no request is sent.
            m_strUserId = "";
            m_strPassword = "";
            m_strToken = "";
        }

        /// <summary>
        /// Gets current user signed in user ID.
        /// </summary>
        /// <returns></returns>
        public string GetSignedInUserId()
        {
            // A null ID, which only a login with a null user ID can leave here, is also returned
            // as an empty string.
            if (string.IsNullOrEmpty(m_strUserId))
            {
                return "";
            }
            return m_strUserId;
        }
        #endregion
    }
}
