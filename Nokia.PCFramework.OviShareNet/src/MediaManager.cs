/*
 * Builds REST requests for media operations, sends them through a shared RESTManager, and turns
 * the reply text into result objects. Each public method clears the one parameter table, fills it
 * with the token and its own fields, picks a relative URL and an HTTP verb, and calls SendRequest.
 * A reply ending in "</error>" is deserialized as Error and thrown as OviShareNetAPIException.
 * Otherwise most methods deserialize the reply into their result type, ShareMedia returns true,
 * and DownloadMedia returns the raw text without the error test. The two upload methods also open
 * the local file and register it with AddFile before sending.
 */
using System;
using System.Collections;
using System.IO;
namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// Handles upload, download, query, and share media.
    /// </summary>
    internal class MediaManager
    {
        #region Internal properties
        /// <summary>
        /// Rest manager.
        /// </summary>
        private RESTManager m_RESTManager;

        /// <summary>
        /// HTTP request parameter list.
        /// </summary>
        private Hashtable m_hParamList;
        #endregion

        #region Init
        /// <summary>
        /// Constructor.
        /// </summary>
        public MediaManager(ref RESTManager RESTManager)
        {
            // Stores the caller's RESTManager reference, so this manager sends through the same
            // object as any other holder of that reference.
            m_RESTManager = RESTManager;
            // One parameter table serves every request. Each public method clears it before adding
            // keys, so no parameter carries over from an earlier call, and since Hashtable.Add
            // throws on a repeated key, each key can be added only once per call.
            m_hParamList = new Hashtable();
        }
        #endregion

        #region Public API
        /// <summary>
        /// Gets the valid extensions and content types of the service.
        /// </summary>
        public Extensions GetExtensions(string UserId, string Token)
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);
            // For UserId "u1" the relative URL is "members/u1/validextensions?", and only the
            // token goes in the parameters.
            string ResponseContent = m_RESTManager.SendRequest(string.Format("members/{0}/validextensions?", UserId), m_hParamList, "GET");

            // Error replies are recognised only by their closing tag: text ending in "</error>"
            // becomes an Error object and is thrown, so this method either returns Extensions or
            // throws.
            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }
            return (Extensions)Utility.Deserialize(typeof(Extensions), ResponseContent);
        }

        /// <summary>
        /// Uploads a media file to OviShare. Returns a media name of success.
        /// </summary>
        public string UploadMedia(string FileName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT, ArrayList ShareWith, string Token)
        {
            m_hParamList.Clear();
            string facebookTags = "";

            // A null Tags list adds no "tags" key, while an empty list adds "tags" with an empty
            // string.
            if (Tags != null)
            {
                string strTags = "";
                foreach (string Tag in Tags)
                {
                    // Comma-joins the tags: ["sea", "sun"] gives "sea,sun". Because the test is on
                    // the joined text, an empty first tag leaves no leading comma: ["", "sun"]
                    // gives "sun".
                    if (string.IsNullOrEmpty(strTags))
                    {
                        strTags = Tag;
                    }
                    else
                    {
                        strTags += "," + Tag;
                    }
                }
                m_hParamList.Add("tags", strTags);
            }

            // FileMode.Open requires the file to exist, so a missing file throws here, before any
            // request is sent.
            FileStream fStream = new FileStream(FileName, FileMode.Open); 

            // retrive the file name from file path
			
			string str = FileName;
			string[] strParent;
					// Keeps the text after the last backslash as the uploaded name:
					// "C:\pics\a.jpg" splits into 3 parts and part 2, "a.jpg", is used. A path
					// with no backslash, such as one with forward slashes only, is used whole.
					strParent = str.Split('\\');
	          int MaxLen=strParent.Length;
	                	string FileTitleName = strParent[MaxLen-1];			
 						// The file is registered with the RESTManager before SendRequest, and the
 						// stream is closed only after SendRequest has returned.
 						m_RESTManager.AddFile(FileTitleName ,facebookTags, fStream);
            // Title, description and location are always added, even when empty; only tags and
            // toList are optional keys here.
            m_hParamList.Add("token", Token);
            m_hParamList.Add("title", FileTitle);
            m_hParamList.Add("description", FileDesc);
            m_hParamList.Add("location", Location);

            string ResponseContent;

            // Without ShareWith the upload posts to "media". With it, recipients are comma-joined
            // into toList and the URL becomes "media?share=1".
            if (ShareWith == null)
            {
                ResponseContent = m_RESTManager.SendRequest("media", m_hParamList, "POST");
            }
            else
            {
                string list = "";
                foreach (string ShareName in ShareWith)
                {
                    if (string.IsNullOrEmpty(list))
                    {
                        list = ShareName;
                    }
                    else
                    {
                        list += "," + ShareName;
                    }
                }
                m_hParamList.Add("toList", list);
                ResponseContent = m_RESTManager.SendRequest("media?share=1", m_hParamList, "POST");
            }
            fStream.Close();


            // On success only the mediaName of the deserialized Media object is returned.
            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            Media media = (Media)Utility.Deserialize(typeof(Media), ResponseContent);
            return media.mediaName;
        }

        /// <summary>
        /// Uploads a media file to the channel.
        /// </summary>
        public string UploadMedia(string FileName, string ChannelName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT, ArrayList ShareWith, string FromName, string FromEmail, string Token)
        {
            // Repeats the steps of the other UploadMedia; only the URL built below differs.
            m_hParamList.Clear();
            string facebookTags = "";

            if (Tags != null)
            {
                string strTags = "";
                foreach (string Tag in Tags)
                {
                    if (string.IsNullOrEmpty(strTags))
                    {
                        strTags = Tag;
                    }
                    else
                    {
                        strTags += "," + Tag;
                    }
                }
                m_hParamList.Add("tags", strTags);
            }


            FileStream fStream = new FileStream(FileName, FileMode.Open); 

            // retrive the file name from file path
            
			string str = FileName;
			string[] strParent;
					strParent = str.Split('\\');
	                int MaxLen=strParent.Length;
	                string FileTitleName = strParent[MaxLen-1];

            m_RESTManager.AddFile(FileTitleName, facebookTags, fStream);

            m_hParamList.Add("token", Token);
            m_hParamList.Add("title", FileTitle);
            m_hParamList.Add("description", FileDesc);
            m_hParamList.Add("location", Location);

            string strURL;

            if (ShareWith == null)
            {
                // For ChannelName "trip" this is "channels/trip/media", or
                // "channels/trip/media?share=1" when ShareWith is given.
                strURL = string.Format("channels/{0}/{1}", ChannelName, "media");
            }
            else
            {
                string list = "";
                foreach (string ShareName in ShareWith)
                {
                    if (string.IsNullOrEmpty(list))
                    {
                        list = ShareName;
                    }
                    else
                    {
                        list += "," + ShareName;
                    }
                }
                m_hParamList.Add("toList", list);
                strURL = string.Format("channels/{0}/{1}", ChannelName, "media?share=1");
            }

            string ResponseContent = m_RESTManager.SendRequest(strURL, m_hParamList, "POST");
            fStream.Close();

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            Media media = (Media)Utility.Deserialize(typeof(Media), ResponseContent);
            return media.mediaName;
        }

        /// <summary>
        /// Retrives a list of media for user and its contacts.
        /// </summary>
        public MediaList GetUsersMediaList(int Page, int Count, string Size, string UserId, string Token)
        {
            // Page and Count are sent as decimal strings, for example "1" and "100". Size is
            // stored as given.
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);
            m_hParamList.Add("page", Page.ToString());
            m_hParamList.Add("count", Count.ToString());
            m_hParamList.Add("size", Size);

            // Differs from GetContactsMediaList only in this path: "members/{UserId}/media?" here
            // versus "members/{UserId}/contacts/media?" there.
            string strURL = string.Format("members/{0}/media?", UserId);
            string ResponseContent = m_RESTManager.SendRequest(strURL, m_hParamList, "GET");
            
            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            return (MediaList)Utility.Deserialize(typeof(MediaList), ResponseContent);
        }

        /// <summary>
        /// Retrives a list of contacts media.
        /// </summary>
        public MediaList GetContactsMediaList(int Page, int Count, string Size, string UserId, string Token)
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);
            m_hParamList.Add("page", Page.ToString());
            m_hParamList.Add("count", Count.ToString());
            m_hParamList.Add("size", Size);

            string strURL = string.Format("members/{0}/contacts/media?", UserId);
            string ResponseContent = m_RESTManager.SendRequest(strURL, m_hParamList, "GET");


            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            return (MediaList)Utility.Deserialize(typeof(MediaList), ResponseContent);
        }

        /// <summary>
        /// Retrives a list of users media.
        /// </summary>
        public MediaList GetMediaList(int Page, int Count, string Token)
        {
            // Sends no user ID and no size; the request carries only the token, page and count on
            // the "media?" path.
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);
            m_hParamList.Add("page", Page.ToString());
            m_hParamList.Add("count", Count.ToString());

            string ResponseContent = m_RESTManager.SendRequest("media?", m_hParamList, "GET");


            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            return (MediaList)Utility.Deserialize(typeof(MediaList), ResponseContent);
        }

        /// <summary>
        /// Shares medias to friends.
        /// </summary>
        public bool ShareMedia(ArrayList MediaList, ArrayList ShareWith, string FromEmail, string FromName, string Subject, string Message, string Title, string Description, ArrayList Tags, string Location, string FileCT, string Token)
        {
            // ShareWith and MediaList are enumerated without a null test, so both must be
            // non-null. Empty lists send empty toList and mediaList values.
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);


            string list = "";
            foreach (string ShareName in ShareWith)
            {
                if (string.IsNullOrEmpty(list))
                {
                    list = ShareName;
                }
                else
                {
                    list += "," + ShareName;
                }
            }
            m_hParamList.Add("toList", list);

            string mlist = "";
            foreach (string MName in MediaList)
            {
                if (string.IsNullOrEmpty(mlist))
                {
                    mlist = MName;
                }
                else
                {
                    mlist += "," + MName;
                }
            }
            m_hParamList.Add("mediaList", mlist); 
            

            // These optional text fields are added only when non-empty, unlike UploadMedia, which
            // always sends title, description and location.
            if (string.IsNullOrEmpty(FromEmail) == false)
            {
                m_hParamList.Add("fromEmail", FromEmail);
            }
            if (string.IsNullOrEmpty(FromName) == false)
            {
                m_hParamList.Add("fromName", FromName);
            }
            if (string.IsNullOrEmpty(Subject) == false)
            {
                m_hParamList.Add("subject", Subject);
            }
            if (string.IsNullOrEmpty(Message) == false)
            {
                m_hParamList.Add("message", Message);
            }

            if (string.IsNullOrEmpty(Title) == false)
            {
                m_hParamList.Add("title", Title);
            }
            if (string.IsNullOrEmpty(Description) == false)
            {
                m_hParamList.Add("description", Description);
            }

            // Tags follow the upload rule instead: any non-null list, even an empty one, adds a
            // "tags" key.
            if (Tags != null)
            {
                string t = "";
                foreach (string Tag in Tags)
                {
                    if (string.IsNullOrEmpty(t))
                    {
                        t = Tag;
                    }
                    else
                    {
                        t += "," + Tag;
                    }
                }
                m_hParamList.Add("tags", t);
            }
            if (string.IsNullOrEmpty(Location) == false)
            {
                m_hParamList.Add("location", Location);
            }
            if (string.IsNullOrEmpty(FileCT) == false)
            {
                m_hParamList.Add("fileCreateTime", FileCT);
            }
            

            // Sharing existing media uses PUT on "media?share=1", while sharing during upload
            // POSTs to the same path.
            string ResponseContent = m_RESTManager.SendRequest("media?share=1", m_hParamList, "PUT");
 
            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }
            // Reached only when the reply is not an error, so this method returns true or throws
            // and never returns false.
            return true;
        }

        /// <summary>
        /// Retrives the media information.
        /// </summary>
        public MediaInfo GetMediaInfo(string MediaName, string Token)
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", Token);

            // For MediaName "m1" the path is "media/m1?".
            string strURL = string.Format("media/{0}?", MediaName);
            string ResponseContent = m_RESTManager.SendRequest(strURL, m_hParamList, "GET");

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }

            return (MediaInfo)Utility.Deserialize(typeof(MediaInfo), ResponseContent);
        }

        /// <summary>
        /// Downloads a media.
        /// </summary>
        public string DownloadMedia(string strMediaList, string strToken)
        {
            m_hParamList.Clear();
            m_hParamList.Add("token", strToken);

            // strMediaList goes straight into the path, for example "binary/m1?". The reply text
            // is returned without the "</error>" test, so an error reply reaches the caller as
            // ordinary text.
            string strURL = string.Format("binary/{0}?", strMediaList);
            return m_RESTManager.SendRequest(strURL, m_hParamList,"GET");
        }
        #endregion
    }
}
