/*
 * Declares the shared types of the data layer: enums for progress notices, cache partitions, sort
 * orders, item kinds and paging direction, the INPDataLayer contract, and the delegates its
 * callbacks use. Many enum members are aliases that share the numeric value of a primary member. A
 * switch over these enums therefore cannot list an alias and its target as separate cases, and
 * ToString of such a value may give either name. ENPQueryType._COUNT sizes the partition array in
 * NPItemCache and is also its "not cached" result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
	/// <summary>
	/// Kinds of notice passed to NPInfoHandler. The aliases below give only three distinct values,
	/// so eFullyPopulated, CompletedUpdateCycle and ENPDataLayerInfo_CompleteQuery cannot be told
	/// apart from BatchCompleted.
	/// </summary>
	public enum ENPDataLayerInfo
	{
		ReachedStart,
		ReachedEnd,
		BatchCompleted,
		// names the callers use
		ENPDataLayerInfo_BeginReached = ReachedStart,
		ENPDataLayerInfo_EndReached = ReachedEnd,
		ENPDataLayerInfo_CompleteQuery = BatchCompleted,
		eFullyPopulated = BatchCompleted,
		CompletedUpdateCycle = BatchCompleted
	}

	/// <summary>
	/// Indexes the three cache partitions. NPItemCache.GetIndex maps a null geo flag to AllItems
	/// (0), true to GeoItems (1) and false to NonGeoItems (2). _COUNT is 3 and is both the array
	/// length and the not-found value of CacheContains.
	/// </summary>
	public enum ENPQueryType
	{
		AllItems = 0,
		GeoItems,
		NonGeoItems,
		_COUNT
	}

	/// <summary>
	/// _COUNT is 4 and counts only None through Description. The aliases after it take explicit
	/// values, so they do not change it. None (0) is the default sort in NPGetItemsData.
	/// </summary>
	public enum ENPSortTypes
	{
		None = 0,
		CreationDate,
		ImportDate,
		Description,
		_COUNT,
		// names the callers use; there is no modified-date order, it sorts by creation date
		ENPSortTypes_CreationDate = CreationDate,
		ENPSortTypes_ImportDate = ImportDate,
		CompareAscending = CreationDate,
		CompareImportDate = ImportDate,
		eAscending = CreationDate,
		NPDefaultSort = CreationDate,
		NPTitleSort = Description,
		NPImportDateSort = ImportDate,
		NPMDModifiedDateSort = CreationDate
	}

	/// <summary>
	/// _COUNT is 7, one past Audio; every alias after it is assigned explicitly, so the count stays
	/// correct.
	/// </summary>
	public enum ENPItemTypes
	{
		Image = 0,
		Video,
		MMS,
		SMS,
		Textnote,
		Blogpost,
		Audio,
		_COUNT,
		// names the callers use
		Photo = Image,
		Images = Image,
		Videos = Video,
		Mms = MMS,
		Messages = MMS,
		Sms = SMS,
		Note = Textnote,
		TextNote = Textnote,
		BlogPost = Blogpost,
		Music = Audio,
		Recordings = Audio
	}

	/// <summary>
	/// Unknown is -1, which keeps a default-constructed NPGetItemsData distinct from a request for
	/// All (0).
	/// </summary>
	public enum ENPGetItemsType
	{
		Unknown = -1,
		All = 0,
		Initial,
		Before,
		After,
		// names the callers use; Next reloads like Initial
		ENPGetItemsType_Next,
		ENPGetItemsType_Initial = Initial,
		ENPGetItemsType_Prev = Before,
		ENPGetItemsType_LastItem = After
	}

	public delegate void GetItemsCompleteDelegate();

	/// <summary>
	/// INPDataLayer
	/// </summary>
    public interface INPDataLayer
	{
		void Init(Object spConnInfo);
		void StartBatchOperation();
		void EndBatchOperation();
		/// <summary>
		/// Each overload adds one trailing flag. The full argument set matches the fields of
		/// NPGetItemsData, which stores the geo flag as a nullable bool.
		/// </summary>
		Guid GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline);
		Guid GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending);
		Guid GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending, bool bGeoOnly);
		Guid GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline);
		Guid GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending);
		Guid GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending, bool bGeoOnly);
		int GetItemsCountSync();
		int GetNonGeoItemsCountSync();
		List<string> GetItemGuidsSync(ENPSortTypes eSortType);
		event NPItemsHandler OnNewItems;
		event NPItemsHandler OnUpdatedItems;
		event NPItemsHandler OnDeletedItems;
		event GetItemsCompleteDelegate GetItemsCompleteEvent;
		void CancelAll();
		void CancelGetItems();
		NPItemGroup AddFolder(string strFolderPath);
		void RemoveFolder(string strFolderPath);
		void GetFolders();
		event NPItemGroupsHandler OnNewFolders;
		event NPItemGroupsHandler OnUpdatedFolders;
		void GetAlbums();
		void GetAlbums(bool bForce);
		void GetAlbumsSync();
		event NPItemGroupsHandler OnNewAlbums;
		event NPItemGroupsHandler OnUpdatedAlbums;
		event NPItemGroupsHandler OnDeletedAlbums;
		void GetLocationTagsSync();
		void GetLocationTags();
		event NPItemGroupsHandler OnNewLocationTags;
		event NPItemGroupsHandler OnUpdatedLocationTags;
		event NPItemGroupsHandler OnDeletedLocationTags;
		void GetContentTagsSync();
		void GetContentTags();
		event NPItemGroupsHandler OnNewContentTags;
		event NPItemGroupsHandler OnUpdatedContentTags;
		event NPItemGroupsHandler OnDeletedContentTags;
		event NPInfoHandler OnInfo;
		event NPProgressHandler OnProgress;
		void UpdateLocationContexts();
		void CancelUpdateLocationContexts();
		void OnDatastoreEvent(IMItem spItem, EMEventType eType);
		void FlushFilter();

		NPItemTypes ItemTypes
		{
			get;
			set;
		}

		string ItemTypeFilter
		{
			get;
		}

		object AlbumGuid
		{
			set;
		}

		string Folder
		{
			set;
		}

		string Keywords
		{
			get;
			set;
		}

		List<List<string>> TagGuids
		{
			set;
		}

		List<string> SameNetworkArea
		{
			set;
		}

		IEnumerable<string> LatestImagesAndVideos
		{
			set;
		}
	}

	public delegate List<string> GetGuidsForPrototype(NPDataStoreUtils dsUtils, string strUniqueId, NPItemTypes itemTypes);

	/// <summary>
	/// Pairs the Guid of a get-items request with one of the ENPDataLayerInfo notices.
	/// </summary>
	public delegate void NPInfoHandler(Guid guidGetItems, ENPDataLayerInfo eInfo);

	public delegate void NPItemGroupsDelegate(NPItemGroupDict itemGroups);
}
