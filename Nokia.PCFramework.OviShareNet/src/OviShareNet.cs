using System;
using System.Net;
using System.Web.Security;
using System.Web;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Collections;



namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// OVIShare .NET API.
    /// A library that provides interfaces that queries, uploads, downloads, or shares 
    /// media data from and to OVI Share by .Net programming language, such as C#, VB.
    /// The library is based on OVIShare REST API (we call the service called OVIShare REST API later) 
    /// and provides a set of API for the developers to access OVIShare able to query, 
    /// upload, download or share media.
    /// </summary>
    public class OviShareNet
    {
        /// <summary>
        /// This stream is static, so every OviShareNet instance in the process shares it and each
        /// thumbnail request replaces it.
        /// </summary>
        public static MemoryStream m_strReponseStream;
        /// <summary>
        /// This flag is static and shared by every instance in the process.
        /// </summary>
        public static bool m_bFlag=false;
        #region Member Variables
        /// <summary>
        /// Rest manager. Handles HTTP requests and repsonses.
        /// </summary>
        private RESTManager m_RESTManager;

        /// <summary>
        /// Handles login, logout, and register.
        /// </summary>
        private UserManager m_UserManager;

        /// <summary>
        /// Handles channel create, share, and get channel functionalities.
        /// </summary>
        private ChannelManager m_ChannelManager;

        /// <summary>
        /// Handles upload, download, query, and share media.
        /// </summary>
        private MediaManager m_MediaManager;

        /// <summary>
        /// Media infomation list.
        /// </summary>
        private ArrayList m_MediaInfoList;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public OviShareNet()
        {
            /** 
             * Initializes all private variables.
             */
            m_RESTManager = null;
            // Every manager stays null until Initialize runs, so any call made before it throws
            // NullReferenceException.
            m_UserManager = null;
            m_ChannelManager = null;
            m_MediaManager = null;
            m_MediaInfoList = null; 
        }

        /// <summary>
        /// Initializes the OVIShare API with API key and secret key given by Nokia after registering ApiKey and its secret on Nokia API registeration site.
        /// </summary>
        /// <param name="ApiKey">Key to identify tool module for Nokia API</param>
        /// <param name="SecretKey">Used to Nokia create and validate nokia_sig that is uesd in each http request made to OVIShare.</param>
        /// <param name="OviShareHostURL">The host url will be the default address or testing address.</param>
        /// <param name="ServerResponseTime">The response timeout (in millsec) (e.g. 60000 in millsec, i.e., 60 seconds.) if the server cannot serve the request.</param>
        public bool Initialize(string ApiKey, string SecretKey, string OviShareHostURL, int ServerResponseTime)
        {
            // Both keys are checked before anything is built; an empty host URL or a timeout of
            // zero is passed on unchecked.
            if ((string.IsNullOrEmpty(ApiKey)) || (string.IsNullOrEmpty(SecretKey)))
            {
                throw (new ArgumentException("Empty apiKey or secret key"));
            }

            // Calling Initialize again builds new managers, which drops the signed-in user and the
            // token.
            m_RESTManager = new RESTManager();

            m_RESTManager.Initialize(ApiKey, SecretKey, OviShareHostURL, ServerResponseTime);
            // The REST progress event is forwarded through this object so callers subscribe only
            // to ProgressEvent.
            m_RESTManager.ProgressEvent += new OnProgressEventDelegate(OnProgressEvent );           

            // All three managers get the same RESTManager, so they share one key, host and
            // timeout.
            m_UserManager = new UserManager(ref m_RESTManager);

            m_ChannelManager = new ChannelManager(ref m_RESTManager);

            m_MediaManager = new MediaManager(ref m_RESTManager);

            m_MediaInfoList = new ArrayList();
            return true;
      }

		/// <summary>
		/// Reports the users the progress update events while uploading or downloading media.
		/// </summary>
		public event OnProgressEventDelegate ProgressEvent;

		/// <summary>
		/// The sender is replaced by this object so subscribers never see the internal RESTManager.
		/// </summary>
		public void OnProgressEvent(object sender, ProgressEventArgs e)
		{
			// Events are dropped when nobody subscribes.
			if (ProgressEvent != null)
			{
				ProgressEvent(this, e);
			}
		}
	

		/// <summary>
		/// Logs in an OVIShare service user by using OVI account username and password. 
		/// </summary>
		/// <param name="UserId">User ID.</param>
		/// <param name="Password">Password.</param>
		/// <returns>If login succeeds, true; otherwise, exception will be thrown.</returns>
		public bool LogIn(string UserID, string Password)
		{
			// On success the token is kept inside UserManager and every later call reads it from
			// there.
			return m_UserManager.Authenticate(UserID, Password);
		}


		/// <summary>
		/// Gets the size of the OVIShare service for the current user.
		/// </summary>
		/// <returns>The size of the OVIShare service for the current user.</returns>
		public SpaceInfo GetSpaceInfo()
		{
			return m_UserManager.GetSpaceInfo();
		}


        /// <summary>
		/// Gets the valid extensions and content types of the service.
		/// </summary>
		/// <returns>The valid extension (e.g., .jpg) and content type of the file (e.g., image/jpg).</returns>
        public Extensions GetExtensions()
        {
            // The current user ID and token are read at call time, so after SignOut both are sent
            // as empty strings.
            return m_MediaManager.GetExtensions(m_UserManager.UserID, m_UserManager.Token);
        }

		/// <summary>
		/// Gets the contacts/users of current signed-in user.
		/// </summary>
		/// <returns>A list of the contacts/users of current signed-in user.</returns>
		public Members GetContacts()
		{
			// UnderContruction always throws, so the contacts request after it is never reached.
			UnderContruction();
			return m_UserManager.GetContacts();
		}

        /// <summary>
        /// Gets a set of CAPTCHAs.
        /// The API is for testing only; usually, not for the mobile end.
        /// </summary>
        /// <returns>A set of CAPTCHAs.</returns>
        public Captcha GetCaptcha()
        {
            // No token is sent, so captchas can be fetched before login, as registration needs.
            Hashtable paraList = new Hashtable();
            string ResponseContent = m_RESTManager.SendRequest("services/captcha?", paraList, "GET");

            if (ResponseContent.EndsWith("</error>"))
            {
                Error err = (Error)Utility.Deserialize(typeof(Error), ResponseContent);
                throw new OviShareNetAPIException(err);
            }
            return (Captcha)Utility.Deserialize(typeof(Captcha), ResponseContent);
        }

        /// <summary>
        /// Registers an OVIShare service user by using OVI account username and password. 
        /// </summary>
        /// <param name="UserId">User ID.</param>
        /// <param name="Password">Password.</param>
        /// <returns>If registeration succeeds, true; otherwise, exception will be thrown.</returns>
        public bool Register(string UserId, string Password, string Email, int CapchaId, string CapchaCode)
        {
            // The short form sends an empty mobile value instead of leaving the parameter out.
            return Register(UserId, Password, Email, CapchaId, CapchaCode, string.Empty);
        }

        /// <summary>
        /// Registers an OVIShare service user by using OVI account username and password. 
        /// </summary>
        /// <param name="UserId">User ID.</param>
        /// <param name="Password">Password.</param>
        /// <returns>If registeration succeeds, true; otherwise, exception will be thrown.</returns>
        public bool Register(string UserId, string Password, string Email, int CapchaId, string CapchaCode, string Mobile)
        {
            return m_UserManager.Register(UserId, Password, Email, CapchaId, CapchaCode, Mobile);
        }

        /// <summary>
        /// Gets the current signed-in user ID. No value will be returned if no user is signed in.
        /// </summary>
        /// <returns>The current signed-in user ID.</returns>
        public string GetSignedInUserId()
        {            
            return m_UserManager.GetSignedInUserId();
        }

        /// <summary>
        /// Signs out the current signed-in user of the service.
        /// </summary>
        public void SignOut()
        {
            m_UserManager.SignOut();
        }
		
        /// <summary>
        /// Gets the contributable channels (a channel that allows the uploading of media) of the current signed-in user.
        /// </summary>
        /// <returns>The contributable channels of the current signed-in user.</returns>
		public Channels GetContributableChannels()
		{
			return m_ChannelManager.GetContributableChannels(m_UserManager.UserID, m_UserManager.Token);
		}

		/// <summary>
		/// Gets the channels that the specific user has rights to see.
		/// </summary>
		/// <param name="UserId">The user ID of the user to get his/her channels.</param>
		/// <returns>The channels that the specific user has rights to see.</returns>
		public Channels GetChannels(string UserId)
		{
			// This throws before the channel request is made.
			UnderContruction();
			return m_ChannelManager.GetChannels(UserId, m_UserManager.Token);
		}

		/// <summary>
		/// Gets the channels that the current signed-in user has rights to see.
		/// </summary>
		/// <returns>The channels that the current signed-in user has rights to see.</returns>
		public Channels GetChannels()
		{
			UnderContruction();
			return null;
		}

		/// <summary>
		/// Gets the information of a specific channel by channel name.
		/// </summary>
		/// <param name="ChannelName">The name of the channel.</param>
		/// <returns>The information of a specific channel.</returns>		
		public Channel GetChannel(string ChannelName)
		{
			UnderContruction();
			return null;
		}

        /// <summary>
        /// Creates a new channel for the current signed-in user.
        /// </summary>
        /// <param name="ChannelName">Channel name to be created.</param>
        /// <param name="bPrivate">The flag indicates channel is private or not.</param>
        /// <returns>true: new channel is created; false: no channel is created.</returns>
        public bool CreateChannel(string ChannelName, bool bPrivate)
        {
            // The short form passes empty description and secret word, both flags false and
            // Permission.Others for every permission.
            return CreateChannel(ChannelName, bPrivate, string.Empty, string.Empty, false, false, Permission.Others, Permission.Others, Permission.Others, Permission.Others);
        }
        /// <summary>
        /// Creates a new channel for the current signed-in user.
        /// </summary>
        /// <param name="ChannelName">Channel name.</param>
        /// <param name="bPrivate">The flag indicates channel is private or not.</param>
        /// <param name="ChannelDescription">(Optional) Description of the channel to be created.</param>
        /// <param name="GuestSecretWord">(Optional) The string that verifies the admissibility of other users to sign in this channel contents.</param>
        /// <param name="AnyCanCintribute">(Optional) The flag indicates whether the channel allow any users to upload media to it or not.</param>
        /// <param name="IsModrated">(Optional) The flag indicates whether the channel allow any users to create a comment on its media or not.</param>
        /// <param name="AddComments">(Optional) The permisstion to create comment for non contributor members; and these is the key of the caller of IS ModeRated is false.</param>
        /// <param name="AddTags">(Optional) The permission to add tag on the channel media for non contributor members.</param>
        /// <param name="SeeParticipants">(Optional) The permission to see the channel participants for non contributor members.</param>
        /// <param name="ViewOriginalImages">(Optional) The permission to view the channel original images for non contributor members.</param>
        /// <returns>true: new channel is created; false: no channel is created.</returns>
		public bool CreateChannel(string ChannelName, bool bPrivate, string ChannelDescription, string GuestSecretWord, bool AnyCanCintribute, bool IsModrated, Permission AddComments, Permission AddTags, Permission SeeParticipants, Permission ViewOriginalImages)
		{
			return m_ChannelManager.CreateChannel(ChannelName, bPrivate, ChannelDescription, GuestSecretWord, AnyCanCintribute, IsModrated, AddComments, AddTags, SeeParticipants, ViewOriginalImages, m_UserManager.UserID, m_UserManager.Token);
		}

		/// <summary>
		/// Deletes a channel for the current signed-in user with channel name.
		/// </summary>
		/// <param name="ChannelName">The channel to be deleted.</param>
		/// <returns>Whether the channel is deleted or not. True, yes, the channel is deleted; otherwise, no.</returns>
        public bool DeleteChannel(string ChannelName)
        {
			UnderContruction();
            return false;
        }

		/// <summary>
		/// Gets the users/members list of a token-protected OVIShare service channel.
		/// </summary>
		/// <param name="ChannelName">The channel name.</param>
		/// <returns>The users/members list of a token-protected OVIShare service channel.</returns>
        public Members GetMembersForAChannel(string ChannelName)
        {
			UnderContruction();
			return null;
        }

        /// <summary>
        /// Provides sharing functionality for you to share a channel. It is to send a notification to all users whose addresses are included in the ToList parameter. 
        /// In addition, the OVIShare service will send an email to each of the users if the sender is provided. If the user does not have any email address or service account in the OVIShare service, an email invitation is sent.
        /// </summary>
        /// <param name="ChannelName">Channel to be shared.</param>
        /// <param name="ShareWith">List of user email address or service account to share the channel with.</param>
        /// <returns>true: the specified channel is shared; false: not shared.</returns>
        public bool ShareChannel(string ChannelName, ArrayList ShareWith)
        {
            // The short form passes empty sender and message fields and false for both flags.
            return ShareChannel(ChannelName, ShareWith, string.Empty, string.Empty, string.Empty, string.Empty, false, false);
        }
        /// <summary>
        /// Provides sharing functionality for you to share a channel. It is to send a notification to all users whose addresses are included in the ToList parameter. 
        /// In addition, the OVIShare service will send an email to each of the users if the sender is provided. If the user does not have any email address or service account in the OVIShare service, an email invitation is sent.
        /// </summary>
        /// <param name="ChannelName">Channel to be shared.</param>
        /// <param name="ShareWith">List of user email address or service account to share the channel with.</param>
        /// <param name="FromEmail">Email address of service user.</param>
        /// <param name="FromName">Given name of service user.</param>
        /// <param name="Subject">Email subject.</param>
        /// <param name="Message">Message body of email.</param>
        /// <param name="bAddAsContact">Whether add shared user to service user's organizer list.</param>
        /// <param name="bMakeContributor">Whether grant a shared user description channel contributor rights.</param>
        /// <returns>true: the specified channel is shared; false: not shared.</returns>
        public bool ShareChannel(string ChannelName, ArrayList ShareWith, string FromEmail, string FromName, string Subject, string Message, bool bAddAsContact, bool bMakeContributor)
        {
            return m_ChannelManager.ShareChannel(ChannelName, ShareWith, FromEmail, FromName, Subject, Message, bAddAsContact, bMakeContributor, m_UserManager.Token);
        }

        /// <summary>
        /// Provides interface for getting the tags of a special media name.
        /// </summary>
        /// <param name="MediaName">Media name.</param>
        /// <returns>All tags for a certain media.</returns>
        public ArrayList GetMediaTags(string MediaName)
        {
			UnderContruction();
			return null;
        }

        /// <summary>
        /// Provides interface for extracting all the tag list of the user.
        /// </summary>
        /// <returns>All tags for the user.</returns>
        public ArrayList GetMediaTags()
        {
			UnderContruction();
			return null;
        }

        /// <summary>
        /// Provides interface for getting all the tags of a special channel.
        /// </summary>
        /// <param name="ChannelName">Channel name.</param>
        /// <returns>All tags of all the medias in this channel.</returns>
        public ArrayList GetMediaTagsFromChannel(string ChannelName)
        {
			UnderContruction();
			return null;
        }
		
        /// <summary>
        /// Provides interface for uploading file by specifing file name. 
        /// </summary>
        /// <param name="FileName">File name (full path source file name).</param>
        /// <returns>The unique OVIShare ID for a media after uploaded. </returns>
        public string UploadMedia(string FileName)
        {
            // Passing null for both lists means no tags parameter and no sharing.
            return UploadMedia(FileName, string.Empty, string.Empty, null, string.Empty, string.Empty, null);
        }
        /// <summary>
        /// Uploads a media file to OVIShare for current signed-in user.
        /// </summary>
        /// <param name="FileName">File name (full path source file name).</param>
        /// <param name="FileTitle">(Optional) Title of media to upload.</param>
        /// <param name="FileDesc">(Optional) Description of media to upload.</param>
        /// <param name="Tags">(Optional) Tag names to be labeled on the file.</param>
        /// <param name="Location">(Optional) Location where media file is taken.</param>
        /// <param name="FileCT">(Optional) File creation time in long format.</param>
        /// <returns>The unique OVIShare ID for a media after uploaded.</returns>
		public string UploadMedia(string FileName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT)
		{
			return UploadMedia(FileName, FileTitle, FileDesc, Tags, Location, FileCT, null);
		}
        /// <summary>
        /// Uploads a media file to OVIShare for current signed-in user.
        /// </summary>
        /// <param name="FileName">File name (full path source file name).</param>
        /// <param name="FileTitle">(Optional) Title of media to upload.</param>
        /// <param name="FileDesc">(Optional) Description of media to upload.</param>
        /// <param name="Tags">(Optional) Tag names to be labeled on the file.</param>
        /// <param name="Location">(Optional) Location where media file is taken.</param>
        /// <param name="FileCT">(Optional) File creation time in long format.</param>
        /// <returns>The unique OVIShare ID for a media after uploaded.</returns>
        public string UploadMedia(string FileName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT, ArrayList ShareWith)
        {
            return m_MediaManager.UploadMedia(FileName, FileTitle, FileDesc, Tags, Location, FileCT, ShareWith, m_UserManager.Token);
        }

        /// <summary>
        /// Provides interface for uploading file to remote OVIShare Server with specified channel.
        /// </summary>
        /// <param name="FileName">Absolute path of media file to be sent to the remote OVIShare Server.</param>
        /// <param name="ChannelName">Channel name.</param>
        /// <returns>The unique OVIShare ID for a media after uploaded.</returns>
        public string UploadMedia(string FileName, string ChannelName)
        {
            // The channel short form sends no tags and no sharing.
            return UploadMedia(FileName, ChannelName, string.Empty, string.Empty, null, string.Empty, string.Empty, null, string.Empty, string.Empty);
        }
        /// <summary>
        /// Uploads media file to the channel.
        /// </summary>
        /// <param name="FileName">Absolute path of media file to be sent to the remote OVIShare Server.</param>
        /// <param name="ChannelName">Name of channel.</param>
        /// <param name="FileTitle">(Optional) Title of media to upload.</param>
        /// <param name="FileDesc">(Optional) Description of media to upload.</param>
        /// <param name="Tags">(Optional) Comma-delimited tag names that the media will be labeled with.</param>
        /// <param name="Location">(Optional) Location where media file is taken.</param>
        /// <param name="FileCT">(Optional) File creation time in unix timestamp format.</param>
        /// <returns>The unique OVIShare ID for a media after uploaded.</returns>
		public string UploadMedia(string FileName, string ChannelName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT)
		{
			return UploadMedia(FileName, ChannelName, FileTitle, FileDesc, Tags, Location, FileCT, null, string.Empty, string.Empty);
		}
        /// <summary>
        /// Uploads media file to the channel.
        /// </summary>
        /// <param name="FileName">Absolute path of media file to be sent to the remote OVIShare Server.</param>
        /// <param name="ChannelName">Name of channel.</param>
        /// <param name="FileTitle">(Optional) Title of media to upload.</param>
        /// <param name="FileDesc">(Optional) Description of media to upload.</param>
        /// <param name="Tags">(Optional) Comma-delimited tag names that will be labeled on the file.</param>
        /// <param name="Location">(Optional) Location where media file is taken.</param>
        /// <param name="FileCT">(Optional) File creation time in unix timestamp format.</param>
        /// <param name="ShareWith">(Optional) A list of email addresses of OVIShare service users (whether user is email address holder or not), or OVIShare service user name to who the channel media is shared with.</param>
        /// <param name="FromName">(Optional) Given name of OVIShare service user who shares the channel.</param>
        /// <param name="FromEmail">(Optional) Email address of OVIShare service user who shares the channel.</param>
        /// <returns>The unique OVIShare ID for a media after uploaded.</returns>
		public string UploadMedia(string FileName, string ChannelName, string FileTitle, string FileDesc, ArrayList Tags, string Location, string FileCT, ArrayList ShareWith, string FromName, string FromEmail)
		{
            return m_MediaManager.UploadMedia(FileName, ChannelName, FileTitle, FileDesc, Tags, Location, FileCT, ShareWith, FromName, FromEmail, m_UserManager.Token);
		}

        /// <summary>
        /// Gets the media information of current signed-in user and its contacts with page, count, and size of media image information.
        /// </summary>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <returns>The media information list.</returns>
        public MediaList GetUsersMediaList(MediaSize MediaSize)
        {
            // The short forms ask for page 1 with 100 items.
            return GetUsersMediaList(MediaSize, 1, 100);
        }
        /// <summary>
        /// Gets the media information of current signed-in user and its contacts with page, count, and size of media image information.
        /// </summary>
        /// <param name="Page">The current page to use.</param>
        /// <param name="Count">The number of items per page.</param>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <returns>The media information list.</returns>
        public MediaList GetUsersMediaList(MediaSize MediaSize, int Page, int Count)
        {
            // "large" is also the value used for a MediaSize that has no case below.
            string size = "large";
            switch (MediaSize)
            {
                case MediaSize.Large:
                    size = "large";
                    break;
                case MediaSize.Medium:
                    size = "medium";
                    break;
                case MediaSize.Thumbnail:
                    size = "thumbnail";
                    break;
                case MediaSize.RoundedThumbnail:
                    // This string is sent to the server exactly as written.
                    size = "roundedthumbnail";
                    break;
            }
            return m_MediaManager.GetUsersMediaList(Page, Count, size, m_UserManager.UserID, m_UserManager.Token);
        }

        /// <summary>
        /// Gets the media information of current signed-in user's contacts with page, count, and size of media image information.
        /// </summary>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <returns>The media information list.</returns>
        public MediaList GetContactsMediaList(MediaSize MediaSize)
        {
            return GetContactsMediaList(MediaSize, 1, 100);
        }
        /// <summary>
        /// Gets the media information of current signed-in user's contacts with page, count, and size of media image information.
        /// </summary>
        /// <param name="Page">The current page to use.</param>
        /// <param name="Count">The number of items per page.</param>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <returns>The media information list.</returns>
        public MediaList GetContactsMediaList(MediaSize MediaSize, int Page, int Count)
        {
            string size = "large";
            switch (MediaSize)
            {
                case MediaSize.Large:
                    size = "large";
                    break;
                case MediaSize.Medium:
                    size = "medium";
                    break;
                case MediaSize.Thumbnail:
                    size = "thumbnail";
                    break;
                case MediaSize.RoundedThumbnail:
                    // The same string as in GetUsersMediaList is sent here.
                    size = "roundedthumbnail";
                    break;
            }
            return m_MediaManager.GetContactsMediaList(Page, Count, size, m_UserManager.UserID, m_UserManager.Token);
        }

        /// <summary>
        /// Gets a media list.
        /// </summary>
        /// <param name="Page">The current page to use.</param>
        /// <param name="Count">The number of items per page.</param>
        /// <returns>MediaList.</returns>
        public MediaList GetMediaList(int Page, int Count)
        {           
            return m_MediaManager.GetMediaList(Page, Count, m_UserManager.Token);            
        }

        /// <summary>
        /// Gets a list of the medias in specific channel, with page, count, size media image information.
        /// </summary>
        /// <param name="Page">The current page to use.</param>
        /// <param name="Count">The number of items per page.</param>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <param name="ChannelName">The channel to get medias.</param>
        /// <returns>The medias that in a specific channel in media list.</returns>
        public MediaList GetMediaList(MediaSize MediaSize, string ChannelName)
        {
			UnderContruction();
			return null;
        }

        /// <summary>
        /// Gets a list of the medias in specific channel, with page, count, size media image information, and sorting type to sort the returning media list.
        /// </summary>
		/// <param name="Page">The current page to use.</param>
        /// <param name="Count">The number of items per page.</param>
        /// <param name="MediaSize">The size of the media image to provide.</param>
        /// <param name="ChannelName">The channel to get medias.</param>
        /// <param name="SortingType">The sorting type of the returning media list.</param>
        /// <returns>The medias that in a specific channel in media list.</returns>
        public MediaList GetMediaList(MediaSize MediaSize, string ChannelName, SortingType SortingType)
        {
			UnderContruction();
			return null;
        }



        /// <summary>
        /// Provides the interface for the user to sharing a collection of media(s) to a specific group of person.
        /// The Interface is tight couple with local device resident in server.Its host is not transparent to client-side.
        /// </summary>
        /// <param name="MediaList">The medias to be shared.</param>
        /// <param name="ShareWith">The list of user email address or service account to share the media with.</param>
        /// <returns>true: the specified channel is shared; false: not shared.</returns>
        public bool ShareMedia(ArrayList MediaList, ArrayList ShareWith)
        {
            // Null tags and empty strings mean that only the token, toList and mediaList are sent.
            return ShareMedia(MediaList, ShareWith, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, string.Empty, string.Empty);
        }
        /// <summary>
        /// Provides the interface for the user to sharing a collection of media(s) to a specific group of person.
        /// The Interface is tight couple with local device resident in server.Its host is not transparent to client-side.
        /// </summary>
        /// <param name="MediaList">The medias to be shared.</param>
        /// <param name="ShareWith">The list of user email address or service account to share the media with.</param>
        /// <param name="FromEmail">Email address of service user who owned the media.</param>
        /// <param name="FromName">Given name of service user who owned the media.</param>
        /// <param name="Subject">Email subject.</param>
        /// <param name="Message">Email message.</param>
        /// <param name="Title">Title for shared media.</param>
        /// <param name="Description">Description for shared media.</param>
        /// <param name="Tags">List of labels that will be attached to the shared media.</param>
        /// <param name="Location">Location where the media is created.</param>
        /// <param name="FileCT">Media creation time in unix timestamp format.</param>
        /// <returns>true: the specified channel is shared; false: not shared.</returns>
        public bool ShareMedia(ArrayList MediaList, ArrayList ShareWith, string FromEmail, string FromName, string Subject, string Message, string Title, string Description, ArrayList Tags, string Location, string FileCT)
        {
            return m_MediaManager.ShareMedia(MediaList, ShareWith, FromEmail, FromName, Subject, Message, Title, Description, Tags, Location, FileCT, m_UserManager.Token);
        }

        /// <summary>
        /// Provides the interface for getting the media information of a single media.
        /// </summary>
        /// <param name="MediaName">The name of the media in OVIShare server that to acquire media information.</param>
        /// <returns>Media information for the media in OVIShare server.</returns>
        public MediaInfo GetMediaInfo(string MediaName)
        {
             return m_MediaManager.GetMediaInfo(MediaName, m_UserManager.Token);
        }

        /// <summary>
        /// Provides the interface for getting the media thumbnail stream of a single media
        /// The interface deducts the image url, firstly by input media name, 
        /// and then replacing "large" by "thumbnail" to get the thumbnail image url
        /// </summary>
        /// <param name="MediaName">The media name of a single media.</param>
        /// <returns>A stream of thumbnail media image.</returns>
        public Stream GetMediaThumbnailStream(string MediaName)
        {
            return GetMediaThumbnailStream(MediaName, string.Empty);
        }

        /// <summary>
        /// Provides the interface for getting the media thumbnail stream of a single media with
        /// imageMediaUrl information input and the function will not need to deduce and 
        /// use the image url information. The OVI Panel (for instance: MediaList) has already
        /// known the information for thumbnail and can acquire media thumbnail stream directly.
        /// This function could save time for media resource acquisition process.
        /// </summary>
        /// <param name="MediaName">The media name of the single media.</param>
        /// <param name="ImageMediaUrl">The imageMediaUrl of the media list.</param>
        /// <returns>A stream of thumbnail media image.</returns>
        public Stream GetMediaThumbnailStream(string MediaName, string ImageMediaUrl)
        {
            string strURL = "";

            ///Once again to ensure this member variable is clean
            if (m_strReponseStream != null)
            {
                // Setting the static stream to null does not dispose the previous one.
                m_strReponseStream = null;
            }
            
            // A fresh stream is made on every call, but the method returns the response stream,
            // not this one.
            m_strReponseStream = new MemoryStream();

            //-------------------Construct URL for getting the stream of thumbnail image-----------------------///
            if (string.IsNullOrEmpty(ImageMediaUrl))
            {
                //If cannot acquire imageMediaUrl from media list (the parameter), it has to get the image url from 
                //server by calling function, GetMediaInfo

                MediaInfo mediaInfo = GetMediaInfo(MediaName); 
                
                // Without a URL from the caller, one extra metadata request supplies it; every
                // "large" in the URL is replaced, not only the size segment.
                strURL = (mediaInfo.imageMediaUrl).Replace("large", "thumbnail");

            }
            else
            {
               
                // Only the first matching size word among large, medium and original is replaced,
                // with large checked first.
                if (ImageMediaUrl.Contains("large"))
                {
                    strURL = (ImageMediaUrl).Replace("large", "thumbnail");

                }
                else if (ImageMediaUrl.Contains("medium"))
                {
                    strURL = (ImageMediaUrl).Replace("medium", "thumbnail");

                }
                else if (ImageMediaUrl.Contains("original"))
                {
                    strURL = (ImageMediaUrl).Replace("original", "thumbnail");

                }
                else
                {
                    strURL = ImageMediaUrl;
                }
                
             }

            // With a URL that holds none of the three size words, the URL is requested as given.
            System.Net.HttpWebRequest feedRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strURL);

            // This request bypasses RESTManager, so it carries no API signature, token or
            // configured timeout, and raises no progress events.
            System.Net.HttpWebResponse feedResponse = (System.Net.HttpWebResponse)feedRequest.GetResponse();

            // The caller owns the returned stream and must close it to release the HTTP response.
            return feedResponse.GetResponseStream();
               
          }
		
        /// <summary>
        /// Downloads media by the unique OVIShare ID for a media after uploaded. （Incompletion）
        /// </summary>
        /// <param name="strMediaList">At the moment, OVIShare supports up to three a subset of Multi-Part Internet Mail Extensions [MIME] requests for multi-part requests.
        /// Each part consists of MIME header and a body. The boundary that separates parts is any string that doesn't occur inside the MIME header data.</param>
        ///  For example, in Java a string returned from Call.UUID() will almost always be a valid boundary string. You can separate parts by sequencing boundary strings. 
        ///  You can terminate a multi-part MIME message by suffixing the boundary with two dashes. For example: ––boundary-string––COMPRESSED-VIEW ORIGINAL-VIEW FULL
        public void DownloadMedia(string strMediaList)
        {
            // This throws at once, so nothing after it runs.
            UnderContruction();
            string strMediaBinary = m_MediaManager.DownloadMedia(strMediaList, m_UserManager.Token);

            ParseMediaBinary(strMediaBinary);

            System.Collections.IEnumerator MediaInfoListEnum;
            MediaInfoListEnum = m_MediaInfoList.GetEnumerator();

            while (MediaInfoListEnum.MoveNext()) 
            {
                MediaInformation mediaInfo = (MediaInformation)MediaInfoListEnum.Current;

                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();

                // ASCII encoding turns every char above 127 into "?", so the bytes written are not
                // the original binary.
                byte[] theImagebyte = asciiEncoding.GetBytes(mediaInfo.strMediaBinary);

                // Every part would be written to the same fixed path, and the break stops after
                // the first one.
                FileStream theFileStream = File.Create(@"C:\Aaa.jpeg", theImagebyte.Length);

                for (int i = 0; i < theImagebyte.Length; ++i)
                {
                    theFileStream.WriteByte(theImagebyte[i]);
                }
                theFileStream.Close();
                break;
            }
        }

        #region Internal functions
        /// <summary>
        /// Parser for media binary and storage into media information list. （Incompletion）
        /// </summary>
        /// <param name="strMediaBinary">A string of media binary.</param>
        private void ParseMediaBinary(string strMediaBinary)
        {
            // This throws first, so the parsing below never runs.
            UnderContruction();

            // Clear the information list
            m_MediaInfoList.Clear();

            // new Guid() is the all-zero GUID, so the boundary is a fixed string, not one taken
            // from the response.
            Guid g = new Guid();
            string strBoundry = g.ToString("D");
            strBoundry = "\r\n--" + strBoundry;
           
            string strPattern1 = strMediaBinary;
                        
            ArrayList MediaBinaryList = new ArrayList();

            //Separate Media List by boundary key words
            while(strPattern1 != strBoundry) 
            {
                // Each pass takes the text between this boundary and the next one as one part.
                string strPattern2 = strPattern1.Substring(strPattern1.IndexOf(strBoundry) + strBoundry.Length);

                int nIndex = strPattern2.IndexOf(strBoundry);

                strPattern2 = strPattern2.Substring(0, nIndex);

                //Add to media information list
                MediaBinaryList.Add(strPattern2);

                // The new start is computed from an index inside strPattern2, not strPattern1.
                strPattern1 = strPattern1.Substring(nIndex + strBoundry.Length);
            }

            System.Collections.IEnumerator MediaBinaryListEnum;

            MediaBinaryListEnum = MediaBinaryList.GetEnumerator();

            //Seperate header and  media binary
            while ( MediaBinaryListEnum.MoveNext())
            {
                MediaInformation theMediaInfo = new MediaInformation();

                string strPattern = (string)MediaBinaryListEnum.Current;

                string strSeparator = "\r\n\r\n";

                // The part header ends at the first blank line; whatever follows it is the body.
                string strMBTitle = strPattern.Substring(0, strPattern.IndexOf(strSeparator));

                string strMBinary = strPattern.Substring(strPattern.IndexOf(strSeparator) + strSeparator.Length);

                theMediaInfo.strMediaBinary = strMBinary;

                // The header is split on CR; item 1 must hold the content type and item 2 the
                // content ID, each after a colon.
                string[] strArr = strMBTitle.Split(new char[1] { '\r' });

                string[] strTypeArr = strArr[1].Split(new char[1] { ':' });

                // The value after the colon keeps its leading space, and a value containing a
                // colon is cut at that colon.
                theMediaInfo.strContentType = strTypeArr[1];

                string[] strIdArr = strArr[2].Split(new char[1] { ':' });

                theMediaInfo.strContentId = strIdArr[1];
                
                // Add the information that contents here to Media information list
                m_MediaInfoList.Add(theMediaInfo);           
            }
            return;
        }

        /// <summary>
        /// This groups function have not been completed.
        /// </summary>
        private void UnderContruction()
        {
            // Every unsupported public method calls this first, so each one throws instead of
            // returning its placeholder value.
            throw new Exception("Currently Not supported by OVIShare REST API");
        }
        #endregion
    }
}
