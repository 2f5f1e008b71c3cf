/*
 * Holds the string keys for the core sync service. These are an event namespace with five event
 * property names, a base sync namespace, property names for the SyncTransfer and SyncItem schema
 * types, and those two type names. Like the other constant classes, it is abstract and carries
 * only const values that are compiled into callers.
 */
using System;
using System.Runtime.InteropServices;
namespace Nokia.MPlatform.MSynchronizationService
{
	[Guid("881546E7-3F2A-49B0-BFDF-E3FB82485DA2")]
	public abstract class MSyncConstants
	{
		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_NS = "http://www.nokia.com/Me2e/ns/sync#event";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_PROPERTY_TYPE = "Type";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_PROPERTY_DONE = "Done";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_PROPERTY_TOTAL = "Total";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_PROPERTY_ERRORXML = "ErrorXML";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_EVENT_PROPERTY_ITEM = "Item";

		/// <summary>
		/// This base namespace is separate from SYNC_EVENT_NS above, so sync item and transfer
		/// properties sit in a different namespace from event properties.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNC_NS = "http://www.nokia.com/Me2e/ns/sync";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCTRANSFER_PROPERTY_GUID = "GUID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCTRANSFER_PROPERTY_TRANSFERUID = "TransferUID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCTRANSFER_PROPERTY_ACCEPTEDTYPES = "AcceptedTypes";

		/// <summary>
		/// This key has the same text as SYNCTRANSFER_PROPERTY_GUID. A lookup by key alone cannot
		/// tell a transfer's GUID from an item's, so the schema type names below are what separate
		/// them.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCITEM_PROPERTY_GUID = "GUID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCITEM_PROPERTY_TRANSFERGUID = "TransferGUID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCITEM_PROPERTY_ITEMGUID = "ItemGUID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SYNCITEM_PROPERTY_SYNCDATE = "SyncDate";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SCHEMA_TYPE_SYNCTRANSFER = "SyncTransfer";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SCHEMA_TYPE_SYNCITEM = "SyncItem";
	}
}
