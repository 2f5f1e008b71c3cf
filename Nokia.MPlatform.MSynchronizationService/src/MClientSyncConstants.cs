/*
 * Groups the string keys used for client sync: one configuration namespace with six property
 * names, then one event namespace with nine property names. Each value is a compile-time const, so
 * C# copies it into every assembly that references it, and changing one means rebuilding those
 * callers. The class is abstract and holds nothing but these constants.
 */
using System;
using System.Runtime.InteropServices;
namespace Nokia.MPlatform.MSynchronizationService
{
	[Guid("1A8EA2C8-3E01-4961-89AE-17EE357FE6C8")]
	public abstract class MClientSyncConstants
	{
		/// <summary>
		/// The configuration namespace is kept apart from the six bare property names that follow,
		/// so each namespace and key pair is built from two separate values.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_NS = "http://www.nokia.com/Me2e/ns/clientsync#config";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_CLSID = "CLSID";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_NAME = "Name";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_SUPPORT = "Support";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_VERSION = "Version";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_HWND = "HWND";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_CONFIG_PROPERTY_MIMETYPES = "MimeTypes";

		/// <summary>
		/// The event namespace starts a second group. Keys such as Type, Done, Total and ErrorXML
		/// have the same text as keys in the other constant classes, so the bare key text alone
		/// does not tell the groups apart.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_NS = "http://www.nokia.com/Me2e/ns/clientsync#event";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_TYPE = "Type";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_DONE = "Done";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_TOTAL = "Total";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_ERRORXML = "ErrorXML";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_MIMETYPE = "MimeType";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_TITLE = "Title";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_DIRECTION = "Direction";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_STATUS = "Status";

		[MarshalAs(UnmanagedType.BStr)]
		public const string CLIENTSYNC_EVENT_PROPERTY_DATASTOREGUID = "DataStoreGUID";
	}
}
