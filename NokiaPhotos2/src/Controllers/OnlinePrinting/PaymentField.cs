/*
 * Plain data holder for one payment field: its kind, display text, the user's entry and an
 * identifier, all freely settable.
 */
using System;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    class PaymentField
    {
        public enum ENPFieldType
        {
            /// <summary>
            /// Numbering starts at 1, so a field whose Type was never set holds 0, which matches
            /// none of these names; PaymentMethod.AddPaymentField creates fields that way.
            /// </summary>
            Information = 1,
            Mandatory = 2,
            Optional = 3
        }

        private ENPFieldType type;
        private String strClearText;
        private String strUserValue;
        private String strId;

        public ENPFieldType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public String ClearText
        {
            get
            {
                return strClearText;
            }
            set
            {
                strClearText = value;
            }
        }

        public String UserValue
        {
            get
            {
                return strUserValue;
            }
            set
            {
                strUserValue = value;
            }
        }

        public String Id
        {
            get
            {
                return strId;
            }
            set
            {
                strId = value;
            }
        }

    }
}
