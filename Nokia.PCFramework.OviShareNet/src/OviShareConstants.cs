/*
 * Shared literals for building requests and reading responses: the HTTP method names that
 * RESTManager.SendRequest compares against, the body content types it sets, and the closing error
 * tag whose presence at the end of a response marks a failure.
 */
namespace Nokia.PCFramework.OviShareNet
{
    public class OviShareConstants
    {
        public const int DEFAULT_PAGE_NO = 1;
        public const int DEFAULT_MEDIA_COUNT = 100;

        public const string CAPTCHA_NAMESPACE = "services/captcha?";
        
        public const string APP_SETTINGS_SECTION_NAME = "//appSettings";

        public const string REQUEST_CONTENT_TYPE = "application/x-www-form-urlencoded";
        public const string MULTI_PARAM_CONTENT_TYPE = "multipart/form-data; boundary=";
        public const string OVI_SHARE_ERROR_XML_TAG = "</error>";

        public const string GET_REQUEST_TYPE = "GET";
        public const string PUT_REQUEST_TYPE = "PUT";
        public const string POST_REQUEST_TYPE = "POST";
        public const string DELETE_REQUEST_TYPE = "DELETE";
    }

}
