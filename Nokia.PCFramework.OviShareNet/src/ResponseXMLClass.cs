/*
 * Target types for XmlSerializer when parsing service responses, as Utility.Deserialize does.
 * XmlRoot names the root element each type accepts, and public fields map to child elements of the
 * same name. Absent elements leave fields at their constructor or default values. Lists marked
 * with XmlElement are read from repeated elements placed directly under the parent, without a
 * wrapping element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Specialized;


#region authentication
namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("auth")]
    public class Auth
    {
        public string token;
        public string twangoId;

        public Auth()
        {
        }

        public Auth(string twangoId, string token)
        {
            this.twangoId = twangoId;
            this.token = token;
        }
    }
   
}
#endregion

#region captcha
namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("captcha")]
    public class Captcha
    {
        public int captchaId;
        public string captchaImageUrl;

        public Captcha()
        {
        }
    }    
}
#endregion

#region error

namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// Parsed when a response ends with the closing error tag, then wrapped in
    /// OviShareNetAPIException by ChannelManager.
    /// </summary>
    [XmlRoot("error")]
    public class Error
    {
        public int errorCode;
        public string errorName;
        public string errorMessage;
        /// <summary>
        /// Stays null unless the error response contains a captcha element.
        /// </summary>
        public Captcha captcha;

        /// <summary>
        /// Defaults keep errorCode 0 and empty text when the response omits these elements.
        /// </summary>
        public Error()
        {
            errorCode = 0;
            errorName = "";
            errorMessage = "";
        }
    }
   
}
#endregion

#region spaceinfo

namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("stats")]
    public class SpaceInfo
    {
        public class Limits
        {
            public long monthlyUploadBandwidthLeft;
            public long monthlyUploadBandwidthLeftTill;
        }

        public SpaceInfo.Limits limits;

        public SpaceInfo()
        {
        }
    }
   
}
#endregion

#region extensions

namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("extensions")]
    public class Extensions
    {
        /// <summary>
        /// Each extension child of the root adds one string.
        /// </summary>
        [XmlElementAttribute("extension")]
        public StringCollection extensions;

        public Extensions()
        {
        }
    }
}
#endregion

#region channel

namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("channel")]
    public class Channel
    {
        public string channelName;
        public string channelTitle;
        public string channelAccess;

        public Channel()
        {
        }
    }

    [XmlRoot("channels")]
    public class Channels
    {
        /// <summary>
        /// Each channel element directly under channels becomes one entry in this list.
        /// </summary>
        [XmlElementAttribute("channel")]
        public List<Channel> channels;

        public Channels()
        { 
        }
    }
}

#endregion


namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("media")]
    public class Media
    {
        public string mediaName;
        public string mediaTitle;
        public string imageMediaUrl;
        public string channelName;
        public string size;


        public Media()
        {
        }

    }

    [XmlRoot("mediaList")]
    public class MediaList
    {
        [XmlElementAttribute("media")]
        public List<Media> mediaInfo;

        public MediaList()
        {
        }
    }

    /// <summary>
    /// Shares the media root name with Media; which class is produced depends only on the type
    /// passed to the serializer.
    /// </summary>
    [XmlRoot("media")]
    public class MediaInfo
    {
        public string mediaName;
        public string mediaTitle;
        public string mediaDescription;
        public string channelName;
        /// <summary>
        /// Reads a channels element whose channel children fill the nested list.
        /// </summary>
        [XmlElement("channels")]
        public Channels channels;
        public string imageMediaUrl;
        public long uploadDate;
        public string canComment;


        public MediaInfo()
        {
            mediaName = "";
            mediaTitle = "";
            mediaDescription = "";
            channelName = "";
            imageMediaUrl = "";
            canComment = "";
        }

    }

}








namespace Nokia.PCFramework.OviShareNet
{
    [XmlRoot("member")]
    public class Member
    {
        public Member()
        {
        }
    }

    [XmlRoot("members")]
    public class Members
    {
        /// <summary>
        /// Each member element is read into a Channel, so only its channelName, channelTitle and
        /// channelAccess children are captured.
        /// </summary>
        [XmlElementAttribute("member")]
        public List<Channel> members;

        public Members()
        {
        }
    }
}
