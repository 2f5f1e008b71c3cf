/*
 * Holds the string keys for single-click sync events: one event namespace and seven property
 * names. Besides Done and Total it has DoneClient, TotalClient and Client, which the other event
 * constant classes lack.
 */
using System;
using System.Runtime.InteropServices;
namespace Nokia.MPlatform.MSynchronizationService
{
	[Guid("1F6E504C-C0A2-497F-895B-3F0096D56752")]
	public abstract class MSingleClickSyncConstants
	{
		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_NS = "http://www.nokia.com/Me2e/ns/singleclicksync#event";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_TYPE = "Type";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_DONE = "Done";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_TOTAL = "Total";

		/// <summary>
		/// DoneClient and TotalClient are keys distinct from Done and Total, so a reader of an
		/// event must pick the pair it needs by name.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_DONECLIENT = "DoneClient";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_TOTALCLIENT = "TotalClient";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_ERRORXML = "ErrorXML";

		[MarshalAs(UnmanagedType.BStr)]
		public const string SINGLECLICKSYNC_EVENT_PROPERTY_CLIENT = "Client";
	}
}
