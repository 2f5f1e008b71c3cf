/*
 * Carries a message text and an integer message type into a message box and brings back the user's
 * answer in Return, an integer that stays 0 until set.
 */
namespace ElteVia
{
    public class MessageBoxInfo
    {
        private int _Messagetype;
        private int _return;
        private string _message;

        public MessageBoxInfo(string message, int messagetype)
        {
            _message = message;
            _Messagetype = messagetype;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public int Return
        {
            get { return _return; }
            set { _return = value; }
        }

        public int Messagetype
        {
            get { return _Messagetype; }
            set { _Messagetype = value; }
        }
    }
}
