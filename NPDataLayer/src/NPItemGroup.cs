/*
 * Describes one group of items by unique id, name, item count and subtype, and builds on demand an
 * MItem whose GUID is that id. Every constructor passes through Init, which sets only the optional
 * values the caller supplied.
 */
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
    public class NPItemGroup
    {
        /// <summary>
        /// SubType values: an album of type 2 (favourites) is a sub-folder of the favourites.
        /// </summary>
        public static class ItemsSubType
        {
            public const int ignAlbum = 2;
        }


        #region Initialization

        public NPItemGroup(string strUniqueId)
        {
            Init(strUniqueId, null, null, null);
        }

        public NPItemGroup(string strUniqueId, int nCount)
        {
            Init(strUniqueId, null, null, nCount);
        }

        public NPItemGroup(string strUniqueId, string strName)
        {
            Init(strUniqueId, strName, null, null);
        }

        public NPItemGroup(string strUniqueId, string strName, int nSubType)
        {
            Init(strUniqueId, strName, nSubType, null);
        }

        /// <summary>
        /// Name and UniqueId are always assigned, so a constructor without a name replaces the
        /// empty default with null. Subtype and count are written only when given: NPItemGroup("a",
        /// 5) leaves SubType at 0 and sets ItemCount to 5.
        /// </summary>
        private void Init(string strUniqueId, string strName, int? nSubType, int? nCount)
        {
            UniqueId = strUniqueId;
            Name = strName;

            if (nSubType.HasValue)
            {
                SubType = nSubType.Value;
            }

            if (nCount != null)
            {
                m_nCount = nCount.Value;
            }
        }

        #endregion Initialization

        #region Public data

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string UniqueId
        {
            get { return m_strUniqueId; }
            set { m_strUniqueId = value; }
        }

        public int ItemCount
        {
            get { return m_nCount; }
            set { m_nCount = value; }
        }

        public int SubType
        {
            get { return m_nSubType; }
            set { m_nSubType = value; }
        }

        public MItem Item
        {
            get
            {
                // The first read creates an MItemClass holding only the UniqueId of that moment.
                // Later UniqueId changes do not reach the cached item, and setting Item to null
                // makes the next read build a new one.
                if (m_Item == null)
                {
                    m_Item = new MItemClass();
                    m_Item.GUID = m_strUniqueId;
                }
                return m_Item;
            }
            set { m_Item = value; }
        }

        public override string ToString()
        {
            // Gives a line such as: a "Trips" count=3 subtype=2.
            return $"{this.m_strUniqueId} \"{this.m_strName}\" count={this.m_nCount} subtype={this.m_nSubType}";
        }

        #endregion Public data


        #region Private data

        private string     m_strName = "";
        private string     m_strUniqueId = "";
        private int        m_nCount;
        private int        m_nSubType;
        private MItem      m_Item;

        #endregion Private data
    }

}
