using System;
using System.Collections;

namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// Not thread-safe: every call clears and refills the one shared parameter table, so concurrent
    /// calls on one instance would mix their parameters.
    /// </summary>
    internal class ChannelManager
    {
        private RESTManager m_RESTManager = null;
        /// <summary>
        /// Reused per call; SendRequest also adds "apikey" into this same table, which is why each
        /// method calls Clear first.
        /// </summary>
        private Hashtable m_hParamList = null;


        public ChannelManager(ref RESTManager RESTManager)
        {
            m_RESTManager = RESTManager;
            m_hParamList = new Hashtable();
        }

        /// <summary>
        /// This function returns all contributable channels.
        /// Doesn't include shared channels that the user is a participant.
        /// </summary>
        /// <param name="UserId">OVI account user Id</param>
        /// <param name="AuthToken">Authenticate Token</param>
        /// <returns>Channels instance</returns>
        public Channels GetContributableChannels(string UserId, string AuthToken)
        {
            // Clear is required: Hashtable.Add throws on a duplicate key, and "apikey" from the
            // previous call is still present.
            m_hParamList.Clear();
            m_hParamList.Add("token", AuthToken);

            // The trailing "?" matters for GET: parameters are appended straight after the
            // namespace with no separator of their own.
            string strResponseXML = m_RESTManager.SendRequest(String.Format("members/{0}/contributablechannels?",UserId), m_hParamList, "GET");

            // Errors are detected by the reply ending in "</error>"; trailing whitespace after the
            // tag would make an error reply be parsed as Channels.
            if (strResponseXML.EndsWith(OviShareConstants.OVI_SHARE_ERROR_XML_TAG))
            {
                Error error = (Error)Utility.Deserialize(typeof(Error), strResponseXML);
                throw new OviShareNetAPIException(error);
            }
            else
            {
                return (Channels)Utility.Deserialize(typeof(Channels), strResponseXML);
            }
        }

        /// <summary>
        /// This function returns the channels of a user.
        /// </summary>
        /// <param name="UserId">OVI account user Id</param>
        /// <param name="AuthToken">Authenticate Token</param>
        /// <returns>Channels instance</returns>
        public Channels GetChannels(string UserId, string AuthToken)
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", AuthToken);

            // This path uses "member", singular, unlike the "members" path used for contributable
            // channels.
            string strResponseXML = m_RESTManager.SendRequest(String.Format("member/{0}/channels?",UserId), m_hParamList, "GET");

            if (strResponseXML.EndsWith(OviShareConstants.OVI_SHARE_ERROR_XML_TAG))
            {
                Error error = (Error)Utility.Deserialize(typeof(Error), strResponseXML);
                throw new OviShareNetAPIException(error);
            }
            else
            {
                return (Channels)Utility.Deserialize(typeof(Channels), strResponseXML);
            }
        }
       
        /// <summary>
        /// This function creates a new channel.
        /// </summary> 
        /// <param name="ChannelName">Channel name to be created</param>
        /// <param name="ChannelDescription">Channel description</param>
       /// <param name="bIsModrated">Channel moderation flag, true if moderated</param>
        /// <param name="AddComments">Allows commenting  item images shared in the channel</param>
        /// <param name="AddTags">Allows tagging  the item images shared in the channel</param>
        /// <param name="SeeParticipants">Allows viewing who are participating in the channel</param>
        /// <param name="ViewOriginalImages">Allows viewing the original image (not scaled) to participants</param>
        /// <param name="UserId">OVI account user Id</param>
        /// <param name="AuthToken">Authenticate Token</param>
        /// <returns>True if Success</returns>
        /// <exception cref="OviShareNetAPIException">
        /// When the method failed in server side.
        /// </exception>
        public bool CreateChannel(string ChannelName, bool bPrivate, string ChannelDescription, string GuestSecretWord,bool bAnyCanCintribute, bool bIsModrated, Permission AddComments, Permission AddTags, Permission SeeParticipants, Permission ViewOriginalImages, string UserId, string AuthToken)
        {
            // Clear first, because SendRequest leaves "apikey" in the table and Add would throw on
            // a repeated key.
            m_hParamList.Clear();
            m_hParamList.Add("token", AuthToken);

            // Optional text fields are sent only when non-empty, so the service applies its own
            // defaults for them.
            if (!String.IsNullOrEmpty(ChannelDescription))
            {
                m_hParamList.Add("description", ChannelDescription);
            }

            if (!String.IsNullOrEmpty(GuestSecretWord))
            {
                m_hParamList.Add("guestSecretWord", GuestSecretWord);
            }

            // The two boolean flags are always sent, as "true" or "false".
            if (bAnyCanCintribute)
            {
                m_hParamList.Add("anyCanContribute", "true");
            }
            else
            {
                m_hParamList.Add("anyCanContribute", "false");
            }

            if (bIsModrated)
            {
                m_hParamList.Add("isModerated", "true");
            }
            else
            {
                m_hParamList.Add("isModerated", "false");
            }

            // For an enum, GetHashCode returns its underlying value, so Permission.Others is sent
            // as "5" and AnyOne as "0".
            m_hParamList.Add("addComment", AddComments.GetHashCode().ToString());
            m_hParamList.Add("addTags", AddTags.GetHashCode().ToString());
            m_hParamList.Add("seeParticipants", SeeParticipants.GetHashCode().ToString());
            m_hParamList.Add("viewOriginalImages", ViewOriginalImages.GetHashCode().ToString());

            // The channel name is embedded in the path as "<UserId>.public_<name>" or
            // "<UserId>.private_<name>", without URL escaping.
            string strNameSpace;
            if (!bPrivate)
            {
                m_hParamList.Add("publicOrPrivate", "public");
                strNameSpace = String.Format("channels/{0}.public_{1}", UserId, ChannelName);
            }
            else
            {
                m_hParamList.Add("publicOrPrivate", "private");
                strNameSpace = String.Format("channels/{0}.private_{1}", UserId, ChannelName);
            }

            // PUT with no file attached goes out form-encoded in the request body.
            string strResponseXML = m_RESTManager.SendRequest(strNameSpace, m_hParamList, "PUT");

            if (strResponseXML.EndsWith(OviShareConstants.OVI_SHARE_ERROR_XML_TAG))
            {
                Error error = (Error)Utility.Deserialize(typeof(Error), strResponseXML);
                throw new OviShareNetAPIException(error);
            }
            else
                return true;
        }

        /// <summary>
        /// This function invites (shares) a channel to another user by email.
        /// By default all channels created with the API are not contributable. To allow user to contribute media to the channel, you have to space
        /// the channel before inviting users to contribute content.
        /// </summary>
        /// <param name="ChannelName">Channel name to be shared</param>
        /// <param name="ShareWith">Email addresses or member IDs to invite to the channel; separate multiple email addresses with commas:</param>
        /// <param name="FromEmail">Email address used as the sender; otherwise the email address is defined in the application settings</param>
        /// <param name="FromName">Sender name; otherwise taken from http header 'HTTP_REFERER'</param>
        /// <param name="Subject">Invitation email subject; otherwise taken from the application preferences</param>
        /// <param name="Message">Invitation email message; otherwise taken from the application preferences</param>
        /// <param name="bAddAsContact">True to add the contact</param>
        /// <param name="bMakeContributor">True to make the contact is the contributor</param>
        /// <param name="Token">Authenticate Token</param>
        /// <returns>True if Success</returns>
         /// <exception cref="OviShareNetAPIException">
        /// When the method failed in server side.
        /// </exception>
        public bool ShareChannel(string ChannelName, ArrayList ShareWith, string FromEmail, string FromName, string Subject, string Message, bool bAddAsContact, bool bMakeContributor, string Token)
        {
            // Clear is required, since the prior call left "apikey" in the table and Add would
            // throw on it.
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);

            // Joins the entries with commas, e.g. {"a@x","b@y"} gives "a@x,b@y"; an empty list
            // sends an empty toList, and a null entry throws.
            string strUseIds = "";
            foreach (string member in ShareWith)
            {
                // Empty entries are dropped, because an empty accumulator is overwritten by the
                // next member.
                if (String.IsNullOrEmpty(strUseIds))
                    strUseIds = member;
                else
                    strUseIds = strUseIds + "," + member;
            }

            m_hParamList.Add("toList", strUseIds);

            if (!String.IsNullOrEmpty(FromEmail))
            {
                m_hParamList.Add("fromEmail", FromEmail);
            }

            if (!String.IsNullOrEmpty(FromName))
            {
                m_hParamList.Add("fromName", FromName);
            }

            if (!String.IsNullOrEmpty(Subject))
            {
                m_hParamList.Add("subject", Subject);
            }

            if (!String.IsNullOrEmpty(Message))
            {
                m_hParamList.Add("message", Message);
            }


            if (bAddAsContact)
            {
                m_hParamList.Add("addAsContact", "true");
            }
            else
            {
                m_hParamList.Add("addAsContact", "false");
            }

            if (bMakeContributor)
            {
                m_hParamList.Add("makeContributor", "true");
            }
            else
            {
                m_hParamList.Add("makeContributor", "false");
            }

            // "share=1" sits in the path query; the signed parameters travel in the PUT body.
            string strResponseXML = m_RESTManager.SendRequest(String.Format("channels/{0}?{1}", ChannelName, "share=1"), m_hParamList, "PUT");

            if (strResponseXML.EndsWith(OviShareConstants.OVI_SHARE_ERROR_XML_TAG))
            {
                Error error = (Error)Utility.Deserialize(typeof(Error), strResponseXML);
                throw new OviShareNetAPIException(error);
            }
            else
                return true;
        }
    }
}
