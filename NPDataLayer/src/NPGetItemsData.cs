/*
 * Carries the arguments of one get-items request, plus the request's Guid and its worker, as
 * public fields. The defaults mark an unset request: Unknown type, zero count, empty previous
 * Guid, no sort and ascending order. m_bGeoOnly is nullable, giving it the same three-way meaning
 * that NPItemCache.GetIndex gives a nullable flag.
 */
using System;

namespace Nokia.Photos
{
	public class NPGetItemsData
	{
		public ENPGetItemsType m_eType = ENPGetItemsType.Unknown;
		public int m_nCount = 0;
		public Guid m_guidPreviousGet = Guid.Empty;
		public object m_objHint;
		public ENPSortTypes m_eSortType = ENPSortTypes.None;
		public bool m_bSortAscending = true;
		public bool? m_bGeoOnly = false;
		public Guid m_Guid;
		public NPDataLayerWorker m_WorkerThread;
		public bool m_bTimeline = false;

		public NPGetItemsData()
		{
		}

        public NPGetItemsData(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortTypes, bool bSortAscending, bool? bGeoOnly, Guid guid, bool bTimeline)
		{
			m_eType = eType;
			m_nCount = nCount;
			m_guidPreviousGet = guidPreviousGet;
			m_objHint = objHint;
			m_eSortType = eSortTypes;
			m_bSortAscending = bSortAscending;
			m_Guid = guid;
			m_bGeoOnly = bGeoOnly;
			m_bTimeline = bTimeline;
		}
	}
}
