/*
 * Event data holding item groups; the single-group constructor wraps the group in a new
 * NPItemGroupDict.
 */
using System;

namespace Nokia.Photos
{
	public class NPNewItemGroupEventArgs : EventArgs
	{
		public NPItemGroupDict m_ItemGroups;

        public NPNewItemGroupEventArgs(NPItemGroupDict itemGroups)
		{
            m_ItemGroups = itemGroups;
		}

        public NPNewItemGroupEventArgs(NPItemGroup itemGroup)
        {
            m_ItemGroups = new NPItemGroupDict();
            m_ItemGroups.Add(itemGroup);
        }
	}
}
