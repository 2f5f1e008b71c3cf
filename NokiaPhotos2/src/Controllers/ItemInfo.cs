using System;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers; // for InfoBase
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Controllers
{
	/// <summary>
	/// Class to encapsulate an item for passing around the NP controllers
	/// </summary>
    public class ItemInfo : InfoBase
    {
        /// <summary>
        /// Null means not yet loaded; a missing ItemType property stays null and is looked up on
        /// each access.
        /// </summary>
        private string m_strItemType;                                   // Media type of the item.
        /// <summary>
        /// MinValue means not yet loaded, as for LastModifiedDate in InfoBase.
        /// </summary>
        private DateTime m_dtImportDate = DateTime.MinValue;            // Import date.

        /// <summary>
        /// Constructor accepting the media item as an argument.
        /// </summary>
        /// <param name="item">MItem object to extract the iformation from.</param>
        public ItemInfo(MItem item)
            : base(item)
        {
            ;
        }

        /// <summary>
        /// The media type of this item.
        /// </summary>
        public string ItemType
        {
            get
            {
                if (m_strItemType == null)
                {
                    m_strItemType = GetString(m_Item, "ItemType", "http://sw.nokia.com/MdE");
                }
                return m_strItemType;
            }
        }

        /// <summary>
        /// Import date of this media item
        /// </summary>
        public DateTime ImportDate
        {
            get
            {
                if (DateTime.MinValue == m_dtImportDate)
                {
                    // Comes from a different namespace than the other properties, which all use
                    // the MdE namespace.
                    m_dtImportDate = GetDateTime(m_Item, "ImportDate", "http://www.nokia.com/Me2e/ns/datastore");
                }
                return m_dtImportDate;
            }
        }

        /// <summary>
        /// Property holding the string of database fields required to create an
        /// ItemInfo object.
        /// </summary>
        public static string DatastoreFields
        {
            // The fields to request when fetching items for ItemInfo; ItemType, ImportDate and
            // LastModifiedDate feed the lazy getters, so leaving one out only makes that getter
            // return null or MinValue.
            get
            {
                return 
                    MDataStoreUtils.MakeField("Item", "ItemType") + ","
                    + MDataStoreUtils.MakeField("Item", "ImportDate") + ","
                    + MDataStoreUtils.MakeField("Item", "LastModifiedDate") + ","
                    + MDataStoreUtils.MakeField("NokiaPhotosItem", "Favorite") + ","
                    + MDataStoreUtils.MakeField("NokiaPhotosItem", "AntiClockwiseRotationSteps") + ","
                    + MDataStoreUtils.MakeField("NokiaPhotosItem", "Timezone");
            }
        }
    }
}
