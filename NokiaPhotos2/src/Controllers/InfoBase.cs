using System;
using Nokia.MPlatform.MItems;
using System.Windows;

namespace Nokia.NokiaPhotos.Controllers
{
	/// <summary>
	/// Base type of ItemInfo and LinkInfo; contains shared attributes.
	/// Used for lightweight objects to avoid potentially heavy memory usage by IMItem.
	/// </summary>
	public class InfoBase
	{
        /// <summary>
        /// Backing store for the item we've wrapped in this InfoBase object.
        /// It is a type of MItem as the constructor accepts MItem objects.
        /// </summary>
		protected MItem m_Item;
		/// <summary>
		/// DateTime.MinValue doubles as "not loaded yet", so a stored value that really is MinValue
		/// is read again on every access.
		/// </summary>
		private DateTime m_dtLastModifiedDate = DateTime.MinValue;

		/// <summary>Constructor.</summary>
		/// <param name="item">Item to use</param>
		protected InfoBase(MItem item)
		{
			m_Item = item;
		}

		/// <summary>Get a (single) DateTime property from an item property collection</summary>
		/// <param name="item">Item to use</param>
		/// <param name="strName">Name of the property to retrieve</param>
		/// <param name="strNamespace">Namespace of the property to retrieve</param>
		/// <returns>DateTime property, DateTime.MinValue if not found</returns>
		protected static DateTime GetDateTime(MItem item, string strName, string strNamespace)
		{
            // Return the specified date time from metadata object.
            if (item.Properties.KeyExists(strName, strNamespace))
            {
                return Convert.ToDateTime(item.Properties[strName, strNamespace]);
            }

            return DateTime.MinValue;
		}

		/// <summary>Get a (single) string property from an item property collection</summary>
		/// <param name="item">Item to use</param>
		/// <param name="strName">Name of the property to retrieve</param>
		/// <param name="strNamespace">Namespace of the property to retrieve</param>
		/// <returns>string property, null if not found</returns>
		protected static string GetString(MItem item, string strName, string strNamespace)
		{
            // Return the specified string from metadata object.
			if (item.Properties.KeyExists(strName, strNamespace))
			{
                return Convert.ToString(item.Properties[strName, strNamespace]);
            }

            return null;
		}

		/// <summary>Expose the saved MItem.</summary>
		public IMItem Item
		{
			get
			{
				return m_Item;
			}
		}

		/// <summary>
		/// The last modified date property.
		/// Cached at first invocation; must set it manually if the
		/// corresponding property has been changed.
		/// </summary>
		public DateTime LastModifiedDate
		{
			// Loaded on first read; after the underlying property changes, the new value must be
			// set here, as the cache is never refreshed on its own.
			get
			{
				if (DateTime.MinValue == m_dtLastModifiedDate)
				{
					m_dtLastModifiedDate = GetDateTime(m_Item, "LastModifiedDate", "http://sw.nokia.com/MdE");
				}
				return m_dtLastModifiedDate;
			}
			set
			{
				m_dtLastModifiedDate = value;
			}
		}

        /// <summary>
        /// This property holds the Globally Unique id of the wrapped item.
        /// </summary>
		public string GUID
		{
            // Read straight from the wrapped item on every call, with no caching.
            get { return m_Item.GUID; }
		}
	}

}
