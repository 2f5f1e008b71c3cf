/*
 * Holds the main and keyword datastores and builds the field lists and conditions passed to the
 * datastore's Get call. Field names take the form Table.Field, or Table! when the field is "!".
 * The DatastoreGet overloads all end in one call to Datastore.Get. On failure it attaches the
 * fields, query and order to the exception's Data before rethrowing, so the query text travels
 * with the error.
 */
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using System;
using NPCOMUtilityObjectsLib;

namespace Nokia.Photos
{
    public class NPDataStoreUtils
    {
        NPCOMUtilityObjectsLib.INPConnectionInfo m_spConnInfo;
        private MDataStore m_Datastore;
        private MDataStore m_KeywordDatastore;

        public NPDataStoreUtils(IMDataStore datastore, IMDataStore keywordDatastore, INPConnectionInfo spConnInfo)
        {
            // The as casts give null instead of throwing when an argument is not an MDataStore.
            m_Datastore = datastore as MDataStore;
            m_KeywordDatastore = keywordDatastore as MDataStore;
            m_spConnInfo = spConnInfo;
        }

        public MDataStore Datastore
        {
            get
            {
                return m_Datastore;
            }
        }

        public MDataStore KeywordDatastore
        {
            get
            {
                return m_KeywordDatastore;
            }
        }

        public MEnum DatastoreGet(string strFields)
        {
            return DatastoreGet(strFields, "", "");
        }

        public MEnum DatastoreGet(string strFields, string strQuery)
        {
            return DatastoreGet(strFields, strQuery, "");
        }

        public MEnum DatastoreGet(string strFields, string strQuery, string strOrderBy)
        {
            try
            {
                MEnum retVal = Datastore.Get(strFields, strQuery, strOrderBy);
                return retVal;
            }
            catch (Exception e)
            {
                e.Data.Add("strFields", strFields);
                e.Data.Add("strQuery", strQuery);
                e.Data.Add("strOrderBy", strOrderBy);
                throw e;
            }
        }

        /// <summary>
        /// For example, MakeCondition("Item", "Id", 5) gives "(Item.Id=5)".
        /// </summary>
        public static string MakeCondition(string strTable, string strField, int nValue)
        {
            return "(" + MakeFieldname(strTable, strField) + "=" + Convert.ToString(nValue) + ")";
        }

        public static string MakeFieldname(string strTable, string strField)
        {
            if ("!" == strField)
            {
                return strTable + "!";
            }
            else
            {
                return strTable + "." + strField;
            }
        }

        /// <summary>
        /// A null or empty query becomes the bare field name with no separator, while a non-empty
        /// one gets ", " first. Repeated calls therefore build a list such as "Item.Title,
        /// Item.GUID".
        /// </summary>
        public static void AppendFieldname(ref string strQuery, string strTable, string strField)
        {
            if (strQuery == null)
            {
                strQuery = "";
            }
            else if (strQuery.Length > 0)
            {
                strQuery = strQuery + ", ";
            }
            strQuery = strQuery + MakeFieldname(strTable, strField);
        }

        public MEnum GetAll(string strItemType)
        {
            // Selects the title, type and GUID of every item whose Item.ItemType equals
            // strItemType. For "Image", the query is Item.ItemType = "Image", with the value in
            // double quotes.
            string strFields = MakeFieldname("Item", "Title") + ", " + MakeFieldname("Item", "ItemType") + ", " + MakeFieldname("Item", "GUID");
            string strQuery = String.Format("{0} = \"{1}\"", MakeFieldname("Item", "ItemType"), strItemType);

            return DatastoreGet(strFields, strQuery);
        }
    }
}
