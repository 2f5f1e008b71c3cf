/*
 * SMS content-type control that loads a message's text from a data store item and reports the
 * message direction and the control's rendered size. SetTextProp first checks the item's
 * MessageText property. If that key is missing, it repopulates the item from the current view's
 * data store. If the text is still null or empty, it reads the file named by the item's URI. The
 * direction comes from the item's Received property, then the thumbnail's Type property, then the
 * locally set field.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Nokia.NokiaPhotos;
using System.IO;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.ContentTypes
{
    public partial class NPCTSMS : NPCTTextBase, INPCTSize
    {
        #region Members

        /// <summary>
        /// Used only when neither the item nor the thumbnail carries a direction. Setting
        /// MsgDirection writes only this field, so it never overrides a stored direction.
        /// </summary>
        ELBMsgDirection _msgDirection = ELBMsgDirection.Received;

        #endregion

        #region Properties

        /// <summary>
        /// The getter returns the direction stored with the message; without one, the value last
        /// set, which is Received by default.
        /// </summary>
        public ELBMsgDirection MsgDirection
        {
            get
            {
                ELBMsgDirection msgDirection = GetMsgDirection();
                return msgDirection != ELBMsgDirection.None ? msgDirection : _msgDirection;
            }
            set { _msgDirection = value; }
        }

        #endregion

        #region Constructors

        public NPCTSMS()
        {
            InitializeComponent();
        }

        #endregion

        #region Interface Implementation
        #region ILBContentType
        public override String DescriptiveName
        {
            get
            {
                return NPResourceUtilities.GetUIString("IDS_LABEL_SHORT_MESSAGE_SERVICE");
            }
        }

        public override Boolean QueryCapability(Int32 cap)
        {
             // Checks cap against the static _arSupportedCap list through the base overload.
             return QueryCapability( cap, _arSupportedCap );
        }

        public override Object Resource
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }


        public override String TypeName
        {
            get
            {
                return "SMS";
            }
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns None when neither key exists. The item's Received value wins over the
        /// thumbnail's Type value even when both are present, and either integer is cast straight
        /// to the enum with no range check.
        /// </summary>
        protected ELBMsgDirection GetMsgDirection()
        {
            ELBMsgDirection msgDirection = ELBMsgDirection.None;
            if (_item != null && _item.Properties.KeyExists("Received", "http://sw.nokia.com/MdE"))
            {
                msgDirection = (ELBMsgDirection)MDataStoreUtils.GetIntProperty(_item, "Received", "http://sw.nokia.com/MdE");
            }
            else if (_thumbnail != null && _thumbnail.Properties.KeyExists("Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail"))
            {
                msgDirection = (ELBMsgDirection)MDataStoreUtils.GetIntProperty(_thumbnail, "Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail");
            }

            return msgDirection;
        }

        protected override void SetTextProp()
        {
            // Sometimes message text is missing, hence populate item
            if (!_item.Properties.KeyExists("MessageText", "http://sw.nokia.com/MdE"))
            {
                // _item is replaced by the populated copy. _item must already be non-null, because
                // its Properties are read just above.
                _item = MDataStoreUtils.PopulateItem(_item, "Message.MessageText", NPUIGlobals.CurrentView.GetDS());
            }

            String strText = null;

            if (_item.Properties.KeyExists("MessageText", "http://sw.nokia.com/MdE"))
            {
                strText = Convert.ToString(_item.Properties["MessageText", "http://sw.nokia.com/MdE"]);
            }

            if (strText == null || strText.Length == 0) // In some cases the message is not in the item, hence read it from a file
            {
                if (_item.Properties.KeyExists("URI", "http://sw.nokia.com/MdE"))
                {
                 String strURI = (String) _item.Properties["URI", "http://sw.nokia.com/MdE"];
                 // The URI is used directly as a file path, and the whole file becomes the text.
                 // File.OpenText throws if the file does not exist.
                 using (StreamReader SR = File.OpenText(strURI))
                 {
                  strText = SR.ReadToEnd();
                 }
                }
            }

            // With no MessageText and no URI, this assigns null or an empty string.
            CTText = strText;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Static, so every SMS instance answers capability queries from this same list.
        /// </summary>
        private static ELBCTCapability[] _arSupportedCap =
            new ELBCTCapability[]
             {ELBCTCapability.VariableSize,
              ELBCTCapability.ShowFullDescriptionInDetail,
              ELBCTCapability.CanPost,
              ELBCTCapability.ShowReducedDescriptionInDetail,
              ELBCTCapability.CanCopy,
              ELBCTCapability.UserImport            
             };
        #endregion

        #region INPCTSize Members

        double INPCTSize.Height
        {
            // ActualHeight and ActualWidth stay 0 until the control has been measured and arranged
            // by layout.
            get { return ActualHeight; }
        }

        double INPCTSize.Width
        {
            get { return ActualWidth; }
        }

        #endregion
    }
}
