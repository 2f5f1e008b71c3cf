using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers; // for InfoBase
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Controllers
{
	/// <summary>
	/// Class to encapsulate a link for passing around the NP controllers
	/// </summary>
	public class LinkInfo : InfoBase
	{
		/// <summary>
		/// Null means not yet loaded, so an absent ToGUID or FromGUID is looked up again on each
		/// access.
		/// </summary>
		private string m_strToGuid;
		private string m_strFromGuid;

		/// <summary>Constructor accepting an IMItem as an argument.</summary>
		/// <param name="item">IMItem object to extract the iformation from.</param>
		public LinkInfo(MItem item) : base(item)
		{
			;
		}

		/// <summary>The ToGUID property of this relation.</summary>
		public string ToGUID
		{
			get
			{
				if (m_strToGuid == null)
				{
					m_strToGuid = GetString(m_Item, "ToGUID", "http://sw.nokia.com/MdE");
				}
				return m_strToGuid;
			}
		}

		/// <summary>The FromGUID property of this relation.</summary>
		public string FromGUID
		{
			get
			{
				if (m_strFromGuid == null)
				{
					m_strFromGuid = GetString(m_Item, "FromGUID", "http://sw.nokia.com/MdE");
				}
				return m_strFromGuid;
			}
		}

		/// <summary>Put together MDS field names to request for a LinkInfo construction</summary>
		/// <returns>field names string</returns>
		public static string DatastoreFields
		{
			// Fields to request when fetching links for LinkInfo; ToGUID and FromGUID feed the
			// lazy getters here, and LastModifiedDate feeds the one in InfoBase.
			get
			{
				return
					MDataStoreUtils.MakeField("Link", "ToGUID") + ","
					+ MDataStoreUtils.MakeField("Link", "FromGUID") + ","
					+ MDataStoreUtils.MakeField("Link", "LastModifiedDate");
			}
		}
	}
}
