/*
 * Wraps a datastore item delivered with an event and reads its GUID and its FromGUID, ToGUID and
 * ItemType properties lazily, fetching each from the item on first access and keeping it. A value
 * that is still null is looked up again on the next access, so an absent property costs a lookup
 * every time. IsLink is true only when both FromGUID and ToGUID hold non-empty text.
 */
using System;
using NPCOMUtilityObjectsLib;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;

namespace Nokia.Photos
{
	internal class NPDatastoreEvent
	{
		public const string M_DATASTORE_EVENT_NS = "http://www.nokia.com/Me2e/ns/datastore#event";
		public const string M_EVENT_PROPERTY_EVENTTYPE = "DataStoreEventType";
		public const string M_EVENT_PROPERTY_ITEM = @"Item";
		private IMItem m_spItem = null;
		string m_strGuid = null;
		string m_strFromGuid = null;
		string m_strToGuid = null;
		string m_strItemType = null;

		public NPDatastoreEvent(IMItem spItem)
		{
			m_spItem = spItem;
		}

		public string Guid
		{
			get
			{
				if (m_strGuid == null && m_spItem != null)
				{
					m_strGuid = m_spItem.GUID;
				}
				return m_strGuid;
			}
		}

		public string FromGuid
		{
			get
			{
				if (m_strFromGuid == null && m_spItem != null)
				{
					m_strFromGuid = NPPropertyUtils.GetStringProperty(m_spItem, "FromGUID", "http://sw.nokia.com/MdE");
				}
				return m_strFromGuid;
			}
		}

        public string ToGuid
		{
			get
			{
				if (m_strToGuid == null && m_spItem != null)
				{
					m_strToGuid = NPPropertyUtils.GetStringProperty(m_spItem, "ToGUID", "http://sw.nokia.com/MdE");
				}
				return m_strToGuid;
			}
		}

        public string ItemType
		{
			get
			{
				if (m_strItemType == null && m_spItem != null)
				{
					m_strItemType = NPPropertyUtils.GetStringProperty(m_spItem, "ItemType", "http://sw.nokia.com/MdE");
				}
				return m_strItemType;
			}
		}

		/// <summary>
		/// An empty string counts as missing, the same as an absent property, for which
		/// GetStringProperty returns null.
		/// </summary>
		public bool HasValidFromGuid
		{
			get
			{
                return FromGuid != null && FromGuid.Length > 0;
			}
		}

		public bool HasValidToGuid
		{
			get
			{
                return ToGuid != null && ToGuid.Length > 0;
			}
		}

		public bool IsLink
		{
			get { return HasValidFromGuid && HasValidToGuid; }
		}
	}
}
