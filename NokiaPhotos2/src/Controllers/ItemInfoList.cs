using System.Collections.Generic;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers; // for ItemInfo

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Wrapped items keyed by GUID; a repeated GUID makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public class ItemInfoList : Dictionary<string, ItemInfo>
	{
		/// <summary>default constructor</summary>
		public ItemInfoList()
		{
			;
		}

		/// <summary>Constructor with conversion</summary>
		/// <param name="items">IMItems to wrap</param>
		public ItemInfoList(MEnum items)
		{
			// Every element is cast to MItem, so anything else in the enumeration throws
			// InvalidCastException.
			foreach (MItem item in items)
			{
				Add(new ItemInfo(item));
			}
		}

		/// <summary>
		/// Convenient Add function keyed by the ItemInfo::GUID property
		/// </summary>
		/// <param name="itemInfo">ItemInfo object to be added</param>
        public void Add(ItemInfo itemInfo)
        {
            // Add the item to the dictionary.
            Add(itemInfo.GUID, itemInfo);
        }
    }
}
