/*
 * Holds the import state of one item: its status, the URL it came from, the URL it gets once
 * imported, a guid, a MIME type and a transaction id. Each property is a plain field accessor with
 * no validation, so callers own every status change and value.
 */
using System;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Data;

using MPlatform = Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MDataStore;

namespace Nokia.NokiaPhotos.Controllers
{
    //
    // Maintains one instance of import for every item. 
    // each item will have the original url and new url (once import is done). 
    // >> import status and other parameters too (if needed)
    //
    public class ImportItem
    {
        private ENPImportItemStatus _itemstatus;

        private string _strorigurl;
        private string _strnewurl;
        private string _strguid;
        private string _strmime;
        private int _transactionid;

        /// <summary>
        /// A fresh item starts as NotStarted with every string empty rather than null, so readers
        /// can test Length without a null check.
        /// </summary>
        public ImportItem()
        {
            _itemstatus = ENPImportItemStatus.NotStarted;
            _strguid = "";
            _strnewurl = "";
            _strorigurl = "";
            _strmime = "";
            // -1 is the value held before any transaction id is assigned.
            _transactionid = -1;
        }

        /// <summary>
        /// Setting this does not check the order of status transitions; any value may follow any
        /// other.
        /// </summary>
        public ENPImportItemStatus ItemStatus
        {
            set
            {
                _itemstatus = value;
            }
            get
            {
                return _itemstatus;
            }
        }

        public string OriginalUrl
        {
            set
            {
                _strorigurl = value;
            }
            get
            {
                return _strorigurl;
            }
        }

        /// <summary>
        /// Stays empty until a caller sets it; nothing here copies or derives it from OriginalUrl.
        /// </summary>
        public string NewUrl
        {
            set
            {
                _strnewurl = value;
            }
            get
            {
                return _strnewurl;
            }
        }

        public string Guid
        {
            set
            {
                _strguid = value;
            }
            get
            {
                return _strguid;
            }
        }


        public string MimeType
        {
            set
            {
                _strmime = value;
            }
            get
            {
                return _strmime;
            }
        }

        public int TransactionId
        {
            set
            {
                _transactionid = value;
            }
            get
            {
                return _transactionid;
            }
        }

    }
}
