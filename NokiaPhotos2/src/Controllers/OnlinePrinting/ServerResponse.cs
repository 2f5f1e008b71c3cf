/*
 * Holds the outcome of an online-printing server call: a response code, a success flag and a
 * message for the user. Setting ResponseCode overwrites the success flag, and 600 is the only code
 * that counts as success. Setting Success to false fills in a default connection-problem message
 * if no message is set yet.
 */
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    public class ServerResponse
    {
        private int             _responsecode;
        private bool            _success;
        private string          _messagetouser;

        public ServerResponse()
        {
            _responsecode = 0;
            _success = true;
            _messagetouser = "";
        }
        
        public int ResponseCode
        {
            get
            {
                return _responsecode;
            }

            set
            {
                _responsecode = value;
                if (_responsecode != 600)
                {
                    // Writing the field directly, not through Success, skips the default-message
                    // fill-in, so a failing code alone leaves MessageToUser empty.
                    _success = false;
                }
                else
                {
                    _success = true;
                }
            }
        }

        public bool Success
        {
            get
            {
                return _success;
            }

            set
            {
                _success = value;
                if (!_success && (_messagetouser == ""))
                {
                    _messagetouser = NPResourceUtilities.GetUIString("IDS_OP_PROBLEM_CONNECTING");
                }
            }
        }

        public string MessageToUser
        {
            get
            {
                return _messagetouser;
            }

            set 
            { 
                _messagetouser = value;
            }
        }
    }
}
