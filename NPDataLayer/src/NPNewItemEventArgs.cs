/*
 * Event data holding a set of items and an optional request Guid. The single-item constructors
 * wrap the item in a new MEnumClass keyed by its GUID.
 */
using System;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
	public class NPNewItemEventArgs : EventArgs
	{
		public MEnum m_Items;
		public Guid? m_Guid = null;

		public NPNewItemEventArgs(IMEnum items, Guid? guid)
			: this(items as MEnum, guid)
		{
		}

		public NPNewItemEventArgs(MEnum items, Guid? guid)
		{
			m_Guid = guid;
			m_Items = items;
		}

		public NPNewItemEventArgs(IMItem item, Guid? guid)
			: this(item as MItem, guid)
		{
		}

		public NPNewItemEventArgs(MItem item, Guid? guid)
		{
			m_Guid = guid;
			m_Items = new MEnumClass();
			m_Items.Add(item, item.GUID);
		}
	}
}
