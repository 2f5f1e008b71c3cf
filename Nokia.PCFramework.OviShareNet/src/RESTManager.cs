/*
 * Sends one signed request per call to the sharing service and returns the raw response text.
 * Initialize must run first to store the API key, secret, host prefix and timeout, and AddFile can
 * stage a stream for the next POST or PUT. SendRequest builds a fresh RESTParameter and lets it
 * sign the parameters. It then puts them in the query string or writes them as a form or multipart
 * body. Upload progress from that object is relayed through this class's own ProgressEvent before
 * the final 100 percent is reported.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Net.Security;

namespace Nokia.PCFramework.OviShareNet
{
    internal struct MediaInformation
    {
        public string strContentType;
        public string strContentId;
        public string strMediaBinary;
    }

    public enum MediaSize
    {
        Large = 0,
        Medium = 1,
        Thumbnail = 2,
        RoundedThumbnail = 3
    }
 
    public enum SortingType
    {
        Recent = 0,
        Popular = 1
    }

    /// <summary>
    /// ChannelManager.CreateChannel sends these as the number from GetHashCode, which for these
    /// int-backed values is the value itself, so Others goes out as "5".
    /// </summary>
    public enum Permission
    {
        AnyOne = 0,
        UnInvitedViewers = 1,
        InvitedViewers = 2,
        Others = 5
    }

    internal class RESTManager
    {

        #region Attibute
        // Keys
        private string m_strKey;
        private string m_strSecret;

        // HTTP Host
        private string m_strHost;

        // Max Server Response Time
        private int m_iServerResponseTime;

        // File information
        private string m_strFileName;
        private string m_FileContentType;
        private Stream m_FileStream;

        /// <summary>
        /// Set by AddFile and cleared after each response, so a staged file is uploaded with one
        /// request only.
        /// </summary>
        private bool m_bFileAdded;

        // Event
        public event OnProgressEventDelegate ProgressEvent = null;


        #endregion
         
        #region public method

        public RESTManager()
        {
            m_strKey = null;
            m_strSecret = null;
            m_strHost = null;
            m_iServerResponseTime = 0;

            m_strFileName = null;
            m_FileContentType = null;
            m_FileStream = null;
            m_bFileAdded = false;
        }

        /// <summary>
        /// Initialize the system
        /// </summary>
        /// <param name="strKey">API Key String</param>
        /// <param name="strSecret">Secret String</param>
        /// <param name="strOviShareHostURL">Host URL</param>
        /// <param name="iServerResponseTime">Max Server Reaponse Time</param>
        /// <returns></returns>
        public bool Initialize(string strKey, string strSecret, string strOviShareHostURL, int iServerResponseTime)
        {
            m_strKey = strKey;
            m_strSecret = strSecret;
            // Request URLs are this value concatenated directly with a namespace such as
            // "channels/...", so it must end with the separator those namespaces expect.
            m_strHost = strOviShareHostURL;
            // Stored as HttpWebRequest.Timeout, which counts milliseconds.
            m_iServerResponseTime = iServerResponseTime;

            return true;
        }

        /// <summary>
        /// Add file stream
        /// </summary>
        /// <param name="strFileName">file name</param>
        /// <param name="strFileContentType">content type</param>
        /// <param name="fileStream">file stream</param>
        public void AddFile(string strFileName, string strFileContentType, Stream fileStream)
        {
            m_strFileName = strFileName;
            m_FileContentType = strFileContentType;
            m_FileStream = fileStream;
            m_bFileAdded = true;
        }


        /// <summary>
        /// Send request
        /// </summary>
        /// <param name="strNamespace">Server Namespace</param>
        /// <param name="hParamList">Parameter list</param>
        /// <param name="strType">Request type</param>
        /// <returns>Response from server</returns>
        public string SendRequest(string strNamespace, Hashtable hParamList, string strType)
        {
            strType = strType.ToUpper();
            
            HttpWebRequest request;

            RESTParameter restParameters = new RESTParameter(m_strSecret);
           
            // The caller's table is modified here. The apikey is added before signing so that the
            // signature covers it, and Hashtable.Add throws if the table already holds apikey, so
            // callers clear it between calls as ChannelManager does.
            hParamList.Add("apikey", m_strKey);
            restParameters.InitializeParamList(hParamList);
          
            // Only POST and PUT carry a body; any other method, after upper-casing, sends the
            // signed parameters in the query string.
            if (OviShareConstants.POST_REQUEST_TYPE == strType
                || OviShareConstants.PUT_REQUEST_TYPE == strType)
            {
                request = (HttpWebRequest)WebRequest.Create(m_strHost + strNamespace);
                request.Method = strType;
                request.Timeout = m_iServerResponseTime;

                // A staged file turns the body into multipart form data and forwards upload
                // progress; without one the parameters are form-url-encoded.
                if (m_bFileAdded)
                {
                    restParameters.ProgressEvent += new OnProgressEventDelegate(OnProgressEvent);
                    restParameters.AddFile(m_strFileName, m_FileContentType, m_FileStream);
                    restParameters.EncodingMultiParamRequest(request);
                }
                else
                {
                    restParameters.EncodingURL(request);
                }

            }
            else
            {
                // Callers pass namespaces ending in "?", such as "member/7/channels?", so the
                // encoded parameter string follows directly as the query.
                request = (HttpWebRequest)WebRequest.Create(m_strHost + strNamespace + restParameters.GetParameter());
                request.Method = strType;
                request.Timeout = m_iServerResponseTime;
                
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader stream_in = new StreamReader(response.GetResponseStream()))
            {
                // RESTParameter stops upload progress at 95; the last 5 are reported only once the
                // response has arrived, giving 100. If GetResponse throws, this reset is skipped
                // and the file stays staged for the next call.
                if (m_bFileAdded)
                {
                    ProgressEventArgs progressArgs = new ProgressEventArgs(95.0f);
                    progressArgs.ProgressPercentage += 5;
                    ProgressEvent(this, progressArgs);
                    m_bFileAdded = false;
                }
                m_bFileAdded = false;


                return stream_in.ReadToEnd();
            }
        }

        #endregion
     

        
        #region private

        /// <summary>
        /// Relays each progress update from the per-request RESTParameter, replacing the sender
        /// with this manager.
        /// </summary>
        public void OnProgressEvent(Object sender, ProgressEventArgs e)
        {
            ProgressEvent(this, e);
        }

       
        #endregion

    }
}
