using System.Collections.Generic;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers; // for LinkInfo

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Links keyed by the link's own GUID, not by ToGUID or FromGUID; a duplicate GUID throws
    /// ArgumentException.
    /// </summary>
    public class LinkInfoList : Dictionary<string, LinkInfo>
	{
		/// <summary>default constructor</summary>
		public LinkInfoList()
		{
			;
		}

		/// <summary>Constructor with conversion</summary>
		/// <param name="items">IMItems to wrap</param>
		public LinkInfoList(MEnum items)
		{
			foreach (MItem item in items)
			{
				Add(item.GUID, new LinkInfo(item));
			}
		}
	}
}
