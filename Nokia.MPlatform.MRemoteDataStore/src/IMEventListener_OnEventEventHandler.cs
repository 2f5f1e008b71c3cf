using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MRemoteDataStore
{
	/// <summary>
	/// Handler for events delivered through the event listener sink.
	/// </summary>
	[ComVisible(false)]
	public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);
}
