/*
 * Holds one read-only snapshot of used, free and total memory amounts, all fixed by the
 * constructor, which takes them in used, free, total order.
 */
using System;using System.Runtime.InteropServices;using Nokia.ElneBex.ConnAPI.Interface_3_1;using Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI;using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;

namespace Nokia.ElneBex
{
	public class CONAMemoryInfo
	{
		long _total;
		long _used;
		long _free;

		public long Total{get{ return _total;}}
		public long Used{get{ return _used;}}
		public long Free{get{ return _free;}}

		public CONAMemoryInfo(long used, long free, long total)
		{
			_used = used;
			_free = free;
			_total = total;
		}
	}
}
