using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Helper class that stores the information about a Message or an email item.
    /// </summary>
    public class MessageInformation
    {
        /// <summary>
        /// Same schema URI the album source item reads properties with.
        /// </summary>
        private const string MdESchemaURI = "http://sw.nokia.com/MdE";

        /// <summary>
        /// The item which describes the message or email item.
        /// </summary>
        private IMItem _item;

        /// <summary>
        /// Constructs a class with the given db item.
        /// </summary>
        /// <param name="dbItem">IMItem representing the E-Mail or the Message Item.</param>
        public MessageInformation(IMItem dbItem)
        {
            this._item = dbItem;
        }

        /// <summary>
        /// Gets the boolean flag.
        /// </summary>
        public bool Received
        {
            get
            {
                // A missing Received counts as false. The && keeps the cast from running on an
                // absent key.
                return _item.Properties.KeyExists("Received", MdESchemaURI) && (bool)_item.Properties["Received", MdESchemaURI];
            }
        }

        /// <summary>
        /// Gets the string identifying the recipient.
        /// </summary>
        public string ToWhom
        {
            get
            {
                // An absent key yields an empty string. The same holds for Sender and MessageText.
                if (_item.Properties.KeyExists("ToWhom", MdESchemaURI))
                {
                    return (string)_item.Properties["ToWhom", MdESchemaURI];
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the string identifying the sender.
        /// </summary>
        public string Sender
        {
            get
            {
                if (_item.Properties.KeyExists("Sender", MdESchemaURI))
                {
                    return (string)_item.Properties["Sender", MdESchemaURI];
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the string representing the message.
        /// </summary>
        public string MessageText
        {
            get
            {
                if (_item.Properties.KeyExists("MessageText", MdESchemaURI))
                {
                    return (string)_item.Properties["MessageText", MdESchemaURI];
                }
                return "";
            }
        }

        /// <summary>
        /// Checks if the DB Item citerea satisfies the Message item or the EMail item.
        /// </summary>
        public bool IsMessage
        {
            get
            {
                // The presence of any one key is enough, and values are not examined. An item with
                // Received false still counts as a message.
                return _item.Properties.KeyExists("Received", MdESchemaURI) || _item.Properties.KeyExists("ToWhom", MdESchemaURI) || _item.Properties.KeyExists("Sender", MdESchemaURI) || _item.Properties.KeyExists("MessageText", MdESchemaURI);
            }
        }
    }
}
